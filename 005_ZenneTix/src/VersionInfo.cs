using System;

namespace ZenneTix.Helpers
{
    /// <summary>
    /// The server's API version, such as "6.7.3", from ServiceContent.About.ApiVersion; Version is
    /// null when the text does not parse.
    /// </summary>
    class VersionInfo
    {
        public VersionInfo(string apiVersion)
        {
            Text = apiVersion;
            Version.TryParse(apiVersion, out var version);
            Version = version;
        }

        public string Text { get; }

        public Version Version { get; }

        public override string ToString() => Text;
    }
}
