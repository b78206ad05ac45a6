using System;
using System.Runtime.InteropServices;

namespace wsVMMSCh
{
    /// <summary>
    /// A Hyper-V host and the credentials for its WMI; MachineName is the host name later passed
    /// to EnumVMs and PostQuery.
    /// </summary>
    [Guid("E5593AC4-3818-445A-AAD0-6E5ACE25212B")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ConnectionProperties : IConnectionProperties
    {
        public ConnectionProperties()
        {
            // Defaults to the local machine, so only credentials need setting there.
            MachineName = Environment.MachineName;
        }

        public string MachineName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
