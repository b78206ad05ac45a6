/*
 * Settable COM data object for one network interface's transmit and receive speeds, which
 * NetworkQuery creates.
 */
using System.Runtime.InteropServices;
namespace WsDockCh
{
    [Guid("A544960A-CBE8-425F-B987-039361C441DD")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class NetworkStats : INetworkStats
    {
        public string Name { get; set; }

        public double TxSpeed { get; set; }

        public double RxSpeed { get; set; }
    }
}
