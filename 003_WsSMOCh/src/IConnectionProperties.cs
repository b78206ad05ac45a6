/*
 * A dual COM interface through which a client names one SQL Server instance, gives its credential
 * fields and sets a flag for Windows authentication.
 */
using System.Runtime.InteropServices;

namespace WsSMOCh
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [Guid("12610D91-1EB9-4A2D-B16A-56AF75C4B7F5")]
    public interface IConnectionProperties
    {
        string Instance { get; set; }

        string Username { get; set; }

        string Password { get; set; }

        bool WindowsAuth { get; set; }
    }
}
