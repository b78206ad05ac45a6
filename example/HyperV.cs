using Wmi;
using wsVMMSCh;

static partial class Program
{
    // A version 2 host in the WMI stand-in: "web" running (processor limit, dynamic memory), "db" off.
    static void HyperV(string host, string[] rest)
    {
        var ns = new Machine(host, "admin", "secret")[@"root\virtualization\v2"];
        // For example, p + "0" gives Microsoft:6A1C0F3E-2B4D-4E5F-8A9B-0C1D2E3F4A5B\0.
        string g = "6A1C0F3E-2B4D-4E5F-8A9B-0C1D2E3F4A5B", p = $@"Microsoft:{g}\";
        var vm = ns.Add("Msvm_ComputerSystem", new { Name = g, ElementName = "web", Caption = "Virtual Machine",
            EnabledState = (ushort)2, OnTimeInMilliseconds = 3723000UL, ReplicationHealth = (ushort)1 });
        ns.Add("Msvm_ComputerSystem", new { Name = "7B2D1A4F-3C5E-4F60-9B0C-1D2E3F4A5B6C", ElementName = "db",
            Caption = "Virtual Machine", EnabledState = (ushort)3 });
        ns.Add("Msvm_Processor", new { SystemName = g, DeviceID = p + "0", LoadPercentage = (ushort)30 });
        ns.Add("Msvm_Processor", new { SystemName = g, DeviceID = p + "1", LoadPercentage = (ushort)10 });
        ns.Add("Msvm_ProcessorSettingData", new { InstanceID = p + "B637", Limit = 50000UL });
        ns.Add("Msvm_MemorySettingData", new { InstanceID = p + "4764", DynamicMemoryEnabled = true,
            VirtualQuantity = 2048UL, Reservation = 512UL, Limit = 8192UL });
        ns.Add("Msvm_Memory", new { SystemName = g, NumberOfBlocks = 3072UL });
        ns.Add("Msvm_SyntheticEthernetPort", new { SystemName = g, DeviceID = p + "N1", PermanentAddress = "00155D010203" });
        ns.Add("Msvm_EmulatedEthernetPort", new { SystemName = g, DeviceID = p + "N0", PermanentAddress = "00155D0A0B0C" });
        ns.Add("Msvm_VirtualSystemSettingData", new { VirtualSystemIdentifier = g, Description = "Checkpoint settings",
            ElementName = "before update", CreationTime = "20250301120000.000000+060" });
        // Add returns the instance it stored, so vm and vs can serve as references in the
        // association instances below.
        var vs = ns.Add("Msvm_VirtualSystemSettingData", new { Description = "Active settings" });
        ns.Add("Msvm_SettingsDefineState", new { ManagedElement = vm, SettingData = vs });
        // Ties the active settings to a disk-image allocation, whose InstanceID ends in the same
        // 83F8\0\0\D tail as the logical disk's DeviceID at the next Add.
        ns.Add("Msvm_VirtualSystemSettingDataComponent", new { GroupComponent = vs,
            PartComponent = ns.Add("Msvm_StorageAllocationSettingData", new { ResourceType = (ushort)31,
                Caption = "Hard Disk Image", InstanceID = p + @"83F8\0\0\D", HostResource = new[] { @"C:\VMs\web.vhdx" } }) });
        // BlockSize times NumberOfBlocks, 512 × 41943040, gives 21474836480 bytes.
        ns.Add("Msvm_LogicalDisk", new { DeviceID = @"Microsoft:83F8\0\0\D", BlockSize = 512UL, NumberOfBlocks = 41943040UL });

        var checker = new WsVMMSCh();
        // Uses the same host, user and password as the Machine that was filled above.
        checker.AddHost(new ConnectionProperties { MachineName = host, Username = "admin", Password = "secret" });
        foreach (var entry in checker.EnumVMs(host, 30)) Print("VM", entry, "");
        Query(checker, host, "web", "CPU", "CPUTotal", "RAMStartup", "RAMMax", "RAMMin", "RAMUsage", "RAMType",
            "RAMPercentage", "NICAddresses", "Snapshots", "VirtualDisks", "VMUptime", "VMName", "VMStatus", "VMReplicationHealth");
        checker.StopWork();
    }
}
