// Stands in for vSphere servers (ESXi or vCenter): the setup API that tests and the example fill
// with users, hosts, datastores, VMs and performance samples, held in memory by machine name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VMware.Vim
{
    public class Server
    {
        internal static readonly Dictionary<string, Server> Servers = new Dictionary<string, Server>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<EntityViewBase> Entities = new List<EntityViewBase>();
        internal readonly List<PerfCounterInfo> Counters = new List<PerfCounterInfo>();
        internal readonly Dictionary<Tuple<string, int, string>, List<long>> Samples = new Dictionary<Tuple<string, int, string>, List<long>>();
        internal readonly HashSet<string> Sessions = new HashSet<string>();
        private int lastKey;

        internal readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        internal string ApiVersion = "6.7.3", ApiType;

        /// <summary>
        /// Replaces any server of that machine name; API type "VirtualCenter" for a vCenter,
        /// "HostAgent" for an ESXi host.
        /// </summary>
        public static Server Add(string machineName, bool vCenter, string userName, string password)
        {
            var server = new Server { ApiType = vCenter ? "VirtualCenter" : "HostAgent" };
            server.Users[userName] = password;
            lock (Servers) Servers[machineName] = server;
            return server;
        }

        public int SessionCount { get { lock (Sessions) return Sessions.Count; } }

        /// <summary>
        /// Milliseconds that each search for objects takes, as on a slow server.
        /// </summary>
        public int Latency { get; set; }

        public HostSystem AddHost(string name, long memoryMB) =>
            Add(new HostSystem { Hardware = new HostHardwareInfo { MemorySize = memoryMB << 20 }, Datastore = new ManagedObjectReference[0] }, "host", name);

        public Datastore AddDatastore(HostSystem host, string name, long capacityMB, long freeMB)
        {
            var ds = Add(new Datastore { Summary = new DatastoreSummary { Capacity = capacityMB << 20, FreeSpace = freeMB << 20 } }, "datastore", name);
            host.Datastore = Append(host.Datastore, ds.MoRef);
            return ds;
        }

        /// <summary>
        /// upSeconds: seconds since power-on, null for a powered-off VM. Tools run while it is on.
        /// </summary>
        public VirtualMachine AddVM(string name, int memoryMB, int? upSeconds) => Add(new VirtualMachine
        {
            Runtime = new VirtualMachineRuntimeInfo
            {
                PowerState = upSeconds.HasValue ? VirtualMachinePowerState.poweredOn : VirtualMachinePowerState.poweredOff,
                BootTime = upSeconds.HasValue ? DateTime.UtcNow.AddSeconds(-upSeconds.Value) : (DateTime?)null
            },
            Guest = new GuestInfo { ToolsRunningStatus = upSeconds.HasValue ? "guestToolsRunning" : "guestToolsNotRunning", Net = new GuestNicInfo[0] },
            Config = new VirtualMachineConfigInfo { Hardware = new VirtualHardware { MemoryMB = memoryMB, Device = new VirtualDevice[0] } },
            LayoutEx = new VirtualMachineFileLayoutEx { Disk = new VirtualMachineFileLayoutExDiskLayout[0], File = new VirtualMachineFileLayoutExFileInfo[0] }
        }, "vm", name);

        /// <summary>
        /// The guest reports the addresses; the first one becomes the VM's primary address.
        /// </summary>
        public void AddNic(VirtualMachine vm, string label, string macAddress, params string[] addresses)
        {
            var hw = vm.Config.Hardware;
            hw.Device = Append(hw.Device, new VirtualEthernetCard { Key = 4000 + hw.Device.Length, DeviceInfo = new Description { Label = label }, MacAddress = macAddress });
            vm.Guest.Net = Append(vm.Guest.Net, new GuestNicInfo { IpAddress = addresses });
            vm.Guest.IpAddress = vm.Guest.IpAddress ?? addresses.FirstOrDefault();
        }

        /// <summary>
        /// A disk of a descriptor file (fileName) and its flat extent.
        /// </summary>
        public void AddDisk(VirtualMachine vm, string fileName, long capacityMB)
        {
            var hw = vm.Config.Hardware;
            var layout = vm.LayoutEx;
            int key = 2000 + hw.Device.Length, file = layout.File.Length;
            hw.Device = Append(hw.Device, new VirtualDisk { Key = key, DeviceInfo = new Description { Label = "Hard disk" }, CapacityInKB = capacityMB << 10, CapacityInBytes = capacityMB << 20 });
            layout.File = Append(Append(layout.File, new VirtualMachineFileLayoutExFileInfo { Key = file, Name = fileName, Type = "diskDescriptor" }),
                new VirtualMachineFileLayoutExFileInfo { Key = file + 1, Name = fileName.Replace(".vmdk", "-flat.vmdk"), Type = "diskExtent" });
            layout.Disk = Append(layout.Disk, new VirtualMachineFileLayoutExDiskLayout { Key = key, Chain = new[] { new VirtualMachineFileLayoutExDiskUnit { FileKey = new[] { file, file + 1 } } } });
        }

        /// <summary>
        /// A snapshot of the VM, a child of parent or, with parent null, a root.
        /// </summary>
        public VirtualMachineSnapshotTree AddSnapshot(VirtualMachine vm, VirtualMachineSnapshotTree parent, string name, DateTime createTime)
        {
            var snapshot = new VirtualMachineSnapshotTree { Name = name, CreateTime = createTime };
            if (parent != null) parent.ChildSnapshotList = Append(parent.ChildSnapshotList, snapshot);
            else vm.Snapshot = new VirtualMachineSnapshotInfo { RootSnapshotList = Append(vm.Snapshot?.RootSnapshotList, snapshot) };
            return snapshot;
        }

        /// <summary>
        /// Real-time samples, oldest first, of a counter named "group.name.unit" (such as
        /// "cpu.usage.percent") for an instance ("" for the whole object).
        /// </summary>
        public void AddSamples(EntityViewBase entity, string counter, string instance, params long[] values)
        {
            var p = counter.Split('.');
            var info = Counters.FirstOrDefault(c => c.GroupInfo.Key == p[0] && c.NameInfo.Key == p[1] && c.UnitInfo.Key == p[2]);
            if (info == null)
                Counters.Add(info = new PerfCounterInfo { Key = Counters.Count + 1, GroupInfo = new ElementDescription { Key = p[0] }, NameInfo = new ElementDescription { Key = p[1] }, UnitInfo = new ElementDescription { Key = p[2] } });
            var key = Tuple.Create(entity.MoRef.Value, info.Key, instance);
            if (!Samples.TryGetValue(key, out var list)) Samples[key] = list = new List<long>();
            list.AddRange(values);
        }

        private T Add<T>(T entity, string prefix, string name) where T : EntityViewBase
        {
            entity.Name = name;
            entity.MoRef = new ManagedObjectReference { Type = typeof(T).Name, Value = prefix + "-" + ++lastKey };
            Entities.Add(entity);
            return entity;
        }

        private static T[] Append<T>(T[] items, T item) => (items ?? new T[0]).Concat(new[] { item }).ToArray();
    }
}
