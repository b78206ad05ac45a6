/*
 * Exercises WsVMMSCh against WMI data built for each test. Checker fills a v2 namespace on hv2 and
 * a v1 namespace on hv1 with Msvm_ instances, links them through association instances, then
 * registers hv2, hv1 and nohost. Each test posts queries through Host.Run, which polls until the
 * query completes, and compares the IResult's Data or ErrorMessage. xUnit builds a new class
 * instance for each test, so every test gets a fresh checker, which Dispose stops.
 */
using System;
using System.Linq;
using System.Threading;
using Wmi;
using wsVMMSCh;
using Xunit;

namespace Tests
{
    public class HyperVTests : IDisposable
    {
        /// <summary>
        /// Fixed VM GUIDs. They tie processors, memory, ports and checkpoints to their VM through
        /// SystemName, VirtualSystemIdentifier, or the GUID inside InstanceID and DeviceID.
        /// </summary>
        const string G1 = "6A1C0F3E-2B4D-4E5F-8A9B-0C1D2E3F4A5B", G2 = "7B2D1A4F-3C5E-4F60-9B0C-1D2E3F4A5B6C",
            G3 = "8C3E2B50-4D6F-4071-8C1D-2E3F4A5B6C7D";

        /// <summary>
        /// Adds a VM row with 90500 ms on-time and replication health 1, which VmQueries expects
        /// back as 90 and OK.
        /// </summary>
        static Instance Vm(Namespace ns, string guid, string name, ushort state) =>
            ns.Add("Msvm_ComputerSystem", new { Name = guid, ElementName = name, Caption = "Virtual Machine", EnabledState = state,
                OnTimeInMilliseconds = 90500UL, ReplicationHealth = (ushort)1 });

        /// <summary>
        /// Links a new settings object to the VM through an Msvm_SettingsDefineState association,
        /// so the disks attached to the returned settings can be reached from the VM.
        /// </summary>
        static Instance Settings(Namespace ns, Instance vm)
        {
            var vssd = ns.Add("Msvm_VirtualSystemSettingData", new { Description = "Active settings" });
            ns.Add("Msvm_SettingsDefineState", new { ManagedElement = vm, SettingData = vssd });
            return vssd;
        }

        /// <summary>
        /// Attaches a storage allocation to the settings through
        /// Msvm_VirtualSystemSettingDataComponent and adds a logical disk of blocks × 512 bytes. In
        /// the calls below, the DeviceID is the InstanceID with its VM GUID segment removed.
        /// </summary>
        static void Disk(Namespace ns, Instance vssd, object settings, string deviceID, ulong blocks)
        {
            ns.Add("Msvm_VirtualSystemSettingDataComponent", new { GroupComponent = vssd, PartComponent = ns.Add("Msvm_StorageAllocationSettingData", settings) });
            ns.Add("Msvm_LogicalDisk", new { DeviceID = deviceID, BlockSize = 512UL, NumberOfBlocks = blocks });
        }

        // hv2 (version 2): "web" running with a processor limit, dynamic memory, two adapters, two
        // checkpoints and a disk beside an ISO; "db's" off. hv1 (version 1): "old" with a
        // checkpoint and a disk.
        static WsVMMSCh Checker()
        {
            var v2 = new Machine("hv2", "admin", "pw")[@"root\virtualization\v2"];
            // The host's own Msvm_ComputerSystem row sits beside the VMs; EnumVMs must leave it
            // out, since its expected list holds only web and db's.
            v2.Add("Msvm_ComputerSystem", new { Name = "HV2", ElementName = "HV2", Caption = "Hosting Computer System", EnabledState = (ushort)2 });
            var webSettings = Settings(v2, Vm(v2, G1, "web", 2));
            Vm(v2, G2, "db's", 3);
            // The processors are added out of device order, with load 20 for \1 before load 40 for
            // \0.
            v2.Add("Msvm_Processor", new { SystemName = G1, DeviceID = $@"Microsoft:{G1}\1", LoadPercentage = (ushort)20 });
            v2.Add("Msvm_Processor", new { SystemName = G1, DeviceID = $@"Microsoft:{G1}\0", LoadPercentage = (ushort)40 });
            v2.Add("Msvm_ProcessorSettingData", new { InstanceID = $@"Microsoft:{G1}\B637", Limit = 50000UL });
            v2.Add("Msvm_MemorySettingData", new { InstanceID = $@"Microsoft:{G1}\4764", DynamicMemoryEnabled = true,
                VirtualQuantity = 2048UL, Reservation = 1024UL, Limit = 4096UL });
            // db's has no Msvm_Memory row, and its startup, reservation and limit are all 1024.
            v2.Add("Msvm_MemorySettingData", new { InstanceID = $@"Microsoft:{G2}\4764", DynamicMemoryEnabled = false,
                VirtualQuantity = 1024UL, Reservation = 1024UL, Limit = 1024UL });
            v2.Add("Msvm_Memory", new { SystemName = G1, NumberOfBlocks = 2048UL });
            // The synthetic port \B is added before the emulated port \A, yet NICAddresses expects
            // \A's address first.
            v2.Add("Msvm_SyntheticEthernetPort", new { SystemName = G1, DeviceID = $@"Microsoft:{G1}\B", PermanentAddress = "00155D010203" });
            v2.Add("Msvm_EmulatedEthernetPort", new { SystemName = G1, DeviceID = $@"Microsoft:{G1}\A", PermanentAddress = "00155D0A0B0C" });
            // On v2, checkpoints are keyed by VirtualSystemIdentifier and added newest first;
            // Snapshots expects them oldest first.
            v2.Add("Msvm_VirtualSystemSettingData", new { VirtualSystemIdentifier = G1, Description = "Checkpoint settings",
                ElementName = "after", CreationTime = "20250302120000.000000+060" });
            v2.Add("Msvm_VirtualSystemSettingData", new { VirtualSystemIdentifier = G1, Description = "Checkpoint settings",
                ElementName = "before", CreationTime = "20250301120000.000000+060" });
            // The ISO image is attached as well, but VirtualDisks expects only the .vhdx, with
            // capacity 1024 from 2097152 blocks × 512 bytes = 1073741824 bytes.
            Disk(v2, webSettings, new { ResourceType = (ushort)31, Caption = "ISO Disk Image", InstanceID = $@"Microsoft:{G1}\83F8\1\0\D",
                HostResource = new[] { @"C:\iso\setup.iso" } }, @"Microsoft:83F8\1\0\D", 4096);
            Disk(v2, webSettings, new { ResourceType = (ushort)31, Caption = "Hard Disk Image", InstanceID = $@"Microsoft:{G1}\83F8\0\0\D",
                HostResource = new[] { @"C:\VMs\web.vhdx" } }, @"Microsoft:83F8\0\0\D", 2097152);

            // The v1 namespace keys checkpoints by SystemName and describes disks with
            // ResourceSubType and Connection instead of ResourceType and HostResource, so both
            // shapes are queried.
            var v1 = new Machine("hv1", "admin", "pw")[@"root\virtualization"];
            var oldSettings = Settings(v1, Vm(v1, G3, "old", 2));
            v1.Add("Msvm_VirtualSystemSettingData", new { SystemName = G3, Description = "Checkpoint settings",
                ElementName = "first", CreationTime = "20240101080000.000000+000" });
            // 1048576 blocks × 512 bytes gives the 512 expected for old.vhd.
            Disk(v1, oldSettings, new { ResourceSubType = "Microsoft Virtual Hard Disk", InstanceID = $@"Microsoft:{G3}\A1\0\0\D",
                Connection = new[] { @"D:\old.vhd" } }, @"Microsoft:A1\0\0\D", 1048576);

            var checker = new WsVMMSCh();
            // nohost has no Machine behind it, so queries sent there fail with the RPC error
            // checked in FailuresAndResults.
            foreach (var host in new[] { "hv2", "hv1", "nohost" })
                checker.AddHost(new ConnectionProperties { MachineName = host, Username = "admin", Password = "pw" });
            return checker;
        }

        /// <summary>
        /// xUnit creates a new test class instance for each test, so each test runs against its own
        /// checker.
        /// </summary>
        readonly WsVMMSCh checker = Checker();

        /// <summary>
        /// Runs after every test, including FailuresAndResults, which has already called StopWork
        /// itself.
        /// </summary>
        public void Dispose() => checker.StopWork();

        /// <summary>
        /// Host.Run returns dynamic; the cast gives typed access to Success, ErrorMessage and Data.
        /// </summary>
        static IResult Run(WsVMMSCh checker, string item, string query, string host = "hv2") => (IResult)Host.Run(checker, host, item, query);

        /// <summary>
        /// Fails the test with the checker's ErrorMessage when the query did not succeed; otherwise
        /// it flattens Data into an object array for Assert.Equal.
        /// </summary>
        static object[] Data(WsVMMSCh checker, string item, string query, string host = "hv2")
        {
            var result = Run(checker, item, query, host);
            Assert.True(result.Success, result.ErrorMessage);
            return result.Data.Cast<object>().ToArray();
        }

        [Fact]
        public void EnumVMsListsTheVirtualMachinesOnly()
        {
            // The host is named HV2 here although it was added as hv2, so host lookup ignores
            // case. States 2 and 3 come back as Enabled and Disabled.
            var vms = checker.EnumVMs("HV2", 30).Cast<IVMEntry>().Select(e => $"{e.Name} {e.Guid} {e.State} {e.StateString}");
            Assert.Equal(new[] { $"web {G1} 2 Enabled", $"db's {G2} 3 Disabled" }, vms);
        }

        [Fact]
        public void CpuIsScaledByTheLimit()
        {
            // Each expected value is twice a raw load: 40 becomes 80 for \0, listed first, and 20
            // becomes 40 for \1. CPUTotal is their mean, 60.
            Assert.Equal(new object[] { 80, 40 }, Data(checker, "web", "cpu"));
            Assert.Equal(new object[] { 60 }, Data(checker, "web", "CPUTotal"));
        }

        [Fact]
        public void RamQueries()
        {
            // Each expected value matches a field set in Checker: 2048 VirtualQuantity, 4096
            // Limit, 1024 Reservation, 2048 Msvm_Memory blocks and true DynamicMemoryEnabled. The
            // percentage is 2048 of 4096 = 50.
            Assert.Equal(new object[] { 2048u, 4096u, 1024u, 2048u, true, 50 },
                new[] { "RAMStartup", "RAMMax", "RAMMin", "RAMUsage", "RAMType", "RAMPercentage" }.SelectMany(q => Data(checker, "web", q)));
            // db's has no Msvm_Memory row and equal startup, minimum and maximum of 1024; its
            // expected percentage is 100.
            Assert.Equal(new object[] { 100 }, Data(checker, "db's", "RAMPercentage"));
        }

        [Fact]
        public void NicAddressesInDeviceIdOrder()
        {
            // \A sorts before \B, so the emulated port's address leads even though it was added
            // second.
            Assert.Equal(new object[] { "00155D0A0B0C", "00155D010203" }, Data(checker, "web", "NICAddresses"));
        }

        [Fact]
        public void SnapshotsOnBothVersions()
        {
            var snapshots = Data(checker, "web", "Snapshots").Cast<ISnapshotData>().ToArray();
            // before (1 March) precedes after (2 March), so results are ordered by CreationTime,
            // not by insertion.
            Assert.Equal(new[] { "before", "after" }, snapshots.Select(s => s.Name));
            // The +060 suffix is an offset in minutes, so 12:00 local time is 11:00 UTC.
            Assert.Equal(new DateTime(2025, 3, 1, 11, 0, 0, DateTimeKind.Utc), snapshots[0].DateTaken.ToUniversalTime());
            // On hv1 the checkpoint is found through SystemName in the v1 namespace.
            Assert.Equal("first", Data(checker, "old", "Snapshots", "hv1").Cast<ISnapshotData>().Single().Name);
        }

        [Fact]
        public void VirtualDisksOnBothVersions()
        {
            Func<string, string, string> disks = (vm, host) =>
                string.Join(";", Data(checker, vm, "VirtualDisks", host).Cast<ILogicalDiskData>().Select(d => $"{d.FileName} {d.Capacity}"));
            Assert.Equal(@"C:\VMs\web.vhdx 1024", disks("web", "hv2"));
            Assert.Equal(@"D:\old.vhd 512", disks("old", "hv1"));
        }

        [Fact]
        public void VmQueries()
        {
            Assert.Equal(new object[] { 90u, "web", "Enabled", "OK" },
                new[] { "VMUptime", "VMName", "VMStatus", "VMReplicationHealth" }.SelectMany(q => Data(checker, "web", q)));
            // The quote in the name is escaped in the WQL literal.
            Assert.Equal(new object[] { "Disabled" }, Data(checker, "db's", "VMStatus"));
        }

        [Fact]
        public void FailuresAndResults()
        {
            // Each failure comes back as an unsuccessful result with a message rather than an
            // exception: an unknown VM, an unknown query, a host never added, and a host that
            // cannot be reached.
            Assert.Equal("VM nope was not found", Run(checker, "nope", "VMStatus").ErrorMessage);
            Assert.Equal("Unknown query", Run(checker, "web", "Bogus").ErrorMessage);
            Assert.Equal("No connection for hv9 found", Run(checker, "web", "VMStatus", "hv9").ErrorMessage);
            Assert.Equal("The RPC server is unavailable.", Run(checker, "web", "VMStatus", "nohost").ErrorMessage);
            // All four results still count after Host.Run fetched them with GetResult;
            // ClearResults empties the store.
            Assert.Equal(4, checker.GetResultsCount());
            checker.ClearResults();
            Assert.Equal(0, checker.GetResultsCount());

            // With a 2-second inactivity timeout, the 4-second pause lets the hv2 connection be
            // dropped, after which hv2 is reported as having no connection.
            checker.InactivityTimeout = 2;
            Assert.True(Run(checker, "web", "VMStatus").Success);
            Thread.Sleep(4000);
            Assert.Equal("No connection for hv2 found", Run(checker, "web", "VMStatus").ErrorMessage);

            // Once work has stopped, PostQuery throws instead of accepting the query.
            checker.StopWork();
            Assert.Throws<InvalidOperationException>(() => checker.PostQuery("hv1", "old", "VMStatus", 30));
        }

        [Fact]
        public void WrongCredentialsAreRefused()
        {
            // Adding hv2 again with a wrong password replaces the credentials stored for that
            // host.
            checker.AddHost(new ConnectionProperties { MachineName = "hv2", Username = "admin", Password = "wrong" });
            Assert.Equal("Access is denied.", Run(checker, "web", "VMStatus").ErrorMessage);
            // EnumVMs reports the refusal by throwing, whereas queries return it as an error
            // message.
            Assert.Throws<UnauthorizedAccessException>(() => checker.EnumVMs("hv2", 30));
        }
    }
}
