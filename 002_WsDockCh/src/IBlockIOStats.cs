/*
 * Read-only dual COM interface over block I/O statistics; BlockIOStats is the settable
 * implementation.
 */
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [Guid("5F9A9931-020C-4BE4-BC77-FE9D1C6C7A48")]
    public interface IBlockIOStats
    {
        int Major { get; }

        int Minor { get; }

        string Op { get; }

        double Speed { get; }
    }
}
