/*
 * Read-only dual COM interface for one network interface's transmit and receive speeds,
 * implemented by NetworkStats.
 */
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [Guid("E295F872-52C5-4D14-A6E5-1E15B4926F96")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface INetworkStats
    {
        string Name { get; }

        double TxSpeed { get; }

        double RxSpeed { get; }
    }
}
