/*
 * COM-visible replication health codes for a VM, stored as a 16-bit unsigned value.
 */
using System.Runtime.InteropServices;

namespace wsVMMSCh
{
    [Guid("9C7B646C-AD3E-4C9C-8243-7790B1B54BEC")]
    [ComVisible(true)]
    public enum VMReplicationHealth : ushort
    {
        NA       = 0,
        OK       = 1,
        Warning  = 2,
        Critical = 3
    };
}
