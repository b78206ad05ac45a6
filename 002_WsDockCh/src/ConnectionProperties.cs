using System.Runtime.InteropServices;

namespace WsDockCh
{
    [Guid("537D2EC4-B944-422D-98C0-AA50AF898BC3")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ConnectionProperties : IConnectionProperties
    {
        public string MachineName { get; set; }

        public int AuthType { get; set; }

        /// <summary>
        /// A .pfx file with the client certificate and its key, used with AuthType TLS.
        /// </summary>
        public string CertificateFile { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
