// Stands in for VMware.Vim's views and data objects of hosts, datastores and VMs: plain fields
// that Server.cs fills.
using System;

namespace VMware.Vim
{
    /// <summary>
    /// vSphere's VirtualMachinePowerState also has a suspended state, which this stub leaves out.
    /// </summary>
    public enum VirtualMachinePowerState { poweredOff, poweredOn }

    public class VirtualMachine : EntityViewBase
    {
        public VirtualMachineRuntimeInfo Runtime;
        public GuestInfo Guest;
        public VirtualMachineConfigInfo Config;
        public VirtualMachineFileLayoutEx LayoutEx;
        public VirtualMachineSnapshotInfo Snapshot;
    }

    public class VirtualMachineRuntimeInfo
    {
        public VirtualMachinePowerState PowerState;
        public DateTime? BootTime;
    }

    public class GuestInfo
    {
        public string ToolsRunningStatus, IpAddress;
        public GuestNicInfo[] Net;
    }

    public class GuestNicInfo
    {
        public string[] IpAddress;
    }

    public class VirtualMachineConfigInfo
    {
        public VirtualHardware Hardware;
    }

    public class VirtualHardware
    {
        public int MemoryMB;
        public VirtualDevice[] Device;
    }

    public class Description
    {
        public string Label;
    }

    public class VirtualDevice
    {
        public int Key;
        public Description DeviceInfo;
    }

    public class VirtualDisk : VirtualDevice
    {
        public long CapacityInKB;
        public long? CapacityInBytes;
    }

    public class VirtualEthernetCard : VirtualDevice
    {
        public string MacAddress;
    }

    public class VirtualMachineFileLayoutEx
    {
        public VirtualMachineFileLayoutExDiskLayout[] Disk;
        public VirtualMachineFileLayoutExFileInfo[] File;
    }

    public class VirtualMachineFileLayoutExDiskLayout
    {
        public int Key;
        public VirtualMachineFileLayoutExDiskUnit[] Chain;
    }

    public class VirtualMachineFileLayoutExDiskUnit
    {
        public int[] FileKey;
    }

    public class VirtualMachineFileLayoutExFileInfo
    {
        public int Key;
        public string Name, Type;
    }

    public class VirtualMachineSnapshotInfo
    {
        public VirtualMachineSnapshotTree[] RootSnapshotList;
    }

    public class VirtualMachineSnapshotTree
    {
        public string Name;
        public DateTime CreateTime;
        public VirtualMachineSnapshotTree[] ChildSnapshotList;
    }

    public class HostSystem : EntityViewBase
    {
        public HostHardwareInfo Hardware;
        public ManagedObjectReference[] Datastore;
    }

    public class HostHardwareInfo
    {
        public long MemorySize;
    }

    public class Datastore : EntityViewBase
    {
        public DatastoreSummary Summary;
    }

    public class DatastoreSummary
    {
        public long Capacity, FreeSpace;
    }
}
