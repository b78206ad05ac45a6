/*
 * Dual COM interface describing one virtual machine by name, provisioning state, location and
 * machine size, all read-only for COM callers.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("A67AA02F-36E5-4B19-BEA9-3A1BB51EBCE2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVMEntry
    {
        string Name { get; }

        string ProvisioningState { get; }

        string Location { get; }

        string MachineSize { get; }
    }
}
