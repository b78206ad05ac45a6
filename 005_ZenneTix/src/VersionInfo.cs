namespace ZenneTix.Helpers
{
    /// <summary>
    /// The server's API version, such as "6.7.3", from ServiceContent.About.ApiVersion.
    /// </summary>
    class VersionInfo
    {
        public VersionInfo(string apiVersion)
        {
            Text = apiVersion;
        }

        public string Text { get; }
    }
}
