/*
 * Names the EnabledState values read from Msvm_ComputerSystem so EnumVMs can report a state by
 * name; any value without a member here prints as its number.
 */
using System.Runtime.InteropServices;

namespace wsVMMSCh
{
    /// <summary>
    /// Msvm_ComputerSystem.EnabledState: 0 to 10 in root\virtualization\v2; 2, 3 and 32768 up in
    /// root\virtualization, whose Starting (32770) is StartingV1 here.
    /// </summary>
    [Guid("FFFB9B61-AAF7-47EC-92C8-3F9FE5DC36B9")]
    [ComVisible(true)]
    public enum VMStatus : ushort
    {
        Unknown           = 0,
        Other             = 1,
        Enabled           = 2,
        Disabled          = 3,
        ShuttingDown      = 4,
        NotApplicable     = 5,
        EnabledButOffline = 6,
        InTest            = 7,
        Deferred          = 8,
        Quiesce           = 9,
        Starting          = 10,
        /// <summary>
        /// From here on the values need the unsigned 16-bit base, which also lets EnumVMs unbox the
        /// boxed ushort EnabledState straight into this enum.
        /// </summary>
        Paused            = 32768,
        Suspended         = 32769,
        StartingV1        = 32770,
        Snapshotting      = 32771,
        Saving            = 32773,
        Stopping          = 32774,
        Pausing           = 32776,
        Resuming          = 32777
    };
}
