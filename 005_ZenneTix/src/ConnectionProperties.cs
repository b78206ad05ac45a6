using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591
namespace ZenneTix
{
    /// <summary>
    /// COM-visible class with a fixed GUID, so COM clients can create it by that identity; changing
    /// the GUID breaks existing registrations.
    /// </summary>
    [Guid("A7C34E5E-3B27-4DD4-8B29-14527BE7D32C")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ConnectionProperties : IConnectionProperties
    {
        public ConnectionProperties()
        {
            // Defaults to the local machine, so only credentials need setting when the server runs
            // locally.
            MachineName = Environment.MachineName;
        }

        #region IConnectionProperties Members

        public string MachineName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
        #endregion

        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                if (obj is ConnectionProperties)
                {
                    var cp = (ConnectionProperties)obj;
                    // Machine names compare case-insensitively, credentials exactly; null
                    // credentials equal only null ones.
                    if (!MachineName.Equals(cp.MachineName, StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(Username, cp.Username, StringComparison.Ordinal) ||
                        !string.Equals(Password, cp.Password, StringComparison.Ordinal))
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes only the machine name, ignoring case as Equals does, which agrees with Equals
            // as long as that name is never changed while the object is a dictionary key.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(MachineName);
        }
    }
}
#pragma warning restore 1591
