/*
 * Dual COM interface for the settings of one host connection; AuthType is a plain int here rather
 * than the AuthType enum.
 */
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [Guid("AE411396-7850-4A25-9A62-ADE2802E311C")]
    public interface IConnectionProperties
    {
        string MachineName { get; set; }

        int AuthType { get; set; }

        string CertificateFile { get; set; }

        string UserName { get; set; }

        string Password { get; set; }
    }
}
