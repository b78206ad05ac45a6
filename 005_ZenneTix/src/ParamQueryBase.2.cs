/*
 * Defines the concrete queries that ParamQueryBase.Execute runs, each pairing a static name with a
 * PerformQuery override that fills a Result already marked successful. Execute lowercases the name
 * into result.Query. The counter queries build a predicate that picks one performance counter by
 * its group, unit and name keys. Most of them pass that predicate and an averaging function to
 * Utility.FillFromPerfCounter, while the two percentage queries fetch samples through
 * Utility.GetPerfCounter and scale each one themselves. The property queries pass a projection
 * from a VirtualMachine to an array into Utility.FillFromVMProperties. Execute copies whatever
 * array lands in Data into an object array and turns any exception thrown here into a failed
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneTix.ParamQueries;
using VMware.Vim;

namespace ZenneTix
{
    namespace ParamQueries
    {
        /// <summary>
        /// Reports CPU usage from the cpu/percent/usage counter, reduced to one whole number by
        /// averaging.
        /// </summary>
        class CpuTotalPerfQuery : ParamQueryBase
        {
            private static readonly string name = "CPUTotal";
            public CpuTotalPerfQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                VimClient client = connection.Client;

                // Matching on the three keys plus an empty Instance keeps only the aggregate
                // series, so per-instance series never enter the average.
                Func<MetricCounterInfo, bool> seriesCondition = mc => mc.Counter.GroupInfo.Key == "cpu" &&
                                                                mc.Counter.UnitInfo.Key == "percent" &&
                                                                mc.Counter.NameInfo.Key == "usage" &&
                                                                string.IsNullOrEmpty(mc.Metric.Instance);
                // Averages the raw samples, divides by 100 and rounds half to even: samples 2540
                // and 2580 average 2560, which gives 25.6 and then 26. Average throws if it is
                // ever given an empty sequence, and Execute would report that as a failed result.
                Func<IEnumerable<long>, int> aggrFunc = p => (int)Math.Round(p.Average() / 100d);
                Utility.FillFromPerfCounter(vmName, result, client, connection.PerfManager, seriesCondition, aggrFunc);
            }
        }

        class DatastoreQuery : ParamQueryBase
        {
            private static readonly string name = "Datastore";
            public DatastoreQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                VimClient client = connection.Client;
                // Datastores are read only from hosts, so a target without the "host:" prefix
                // fails at once and Data is left unset. The prefix is compared case-insensitively.
                if (!vmName.StartsWith("host:", StringComparison.OrdinalIgnoreCase))
                {
                    result.Success = false;
                    result.ErrorMessage = "This query makes sense only for hosts.";
                    return;
                }
                // Strips the five-character prefix, so "host:esx01" gives "esx01". A bare "host:"
                // gives an empty name, which selects the GetHost overload that takes no name.
                var hostName = vmName.Substring(5);
                HostSystem host = string.IsNullOrEmpty(hostName) ? Utility.GetHost(client) : Utility.GetHost(hostName, client);
                // Each datastore reference is resolved with GetView, and its byte counts are
                // divided twice by 1024 into whole mebibytes: a capacity of 107374182400 bytes
                // becomes 102400. FreePercentage multiplies before it divides, so the integer
                // division keeps precision and then truncates: 349 free parts in 1000 give 34, not
                // 35.
                if (host != null)
                {
                    // Fill in some other details specific for this property plus VM name.
                    result.Data = host.Datastore.Select(ds => (Datastore)client.GetView(ds, null))
                        
                        .Select(d => new DataStoreData
                                         {
                                             Name = d.Name,
                                             // Data comes in Bytes
                                             Capacity = (uint) (d.Summary.Capacity/1024/1024),
                                             Free = (uint) (d.Summary.FreeSpace/1024/1024),
                                             FreePercentage = (uint) (d.Summary.FreeSpace*100/d.Summary.Capacity)
                                         }).ToArray();
                }
                else
                {
                    result.Success = false;
                    // The message quotes the whole target with its prefix, for example "Host
                    // 'host:esx01' was not found."
                    result.ErrorMessage = String.Format("Host '{0}' was not found.", vmName);
                }
            }
        }

        /// <summary>
        /// Lists each virtual disk of a VM with its size and descriptor file name.
        /// </summary>
        class DisksInfoParamQuery : ParamQueryBase
        {
            private static readonly string name = "VirtualDisks";

            public DisksInfoParamQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                // Uses the byte count when it is present and otherwise falls back to CapacityInKB.
                // Both paths give mebibytes: 41943040 KB / 1024 = 40960, the same as 42949672960
                // bytes / 1024 / 1024.
                Func<VirtualDisk, uint> capacityFunc = disk =>
                                                           {
                                                               if (!disk.CapacityInBytes.HasValue)
                                                               {
                                                                   return (uint)(disk.CapacityInKB / 1024);
                                                               }
                                                               return
                                                                   (uint)(disk.CapacityInBytes.Value/1024/1024);
                                                           };
                // Pairs each VirtualDisk device with its LayoutEx.Disk entry by Key, and either
                // side without a partner drops out of the inner join. For each pair, the file keys
                // of all chain links are flattened, de-duplicated and joined against the files
                // typed "diskDescriptor". The first match in chain order supplies FileName. If
                // nothing matches, First throws, and Execute turns that into a failed result.
                Func<VirtualMachine, Array> props = v =>
                    Enumerable.Cast<VirtualDisk>(v.Config.Hardware.Device.Where(dev => dev is VirtualDisk))
                        .Join(v.LayoutEx.Disk,
                              vd => vd.Key,
                              ld => ld.Key,
                              (vd1, ld1) =>
                              new LogicalDiskData
                                  {
                                      Capacity = capacityFunc(vd1),
                                      FileName =
                                          ld1.Chain.SelectMany(c => c.FileKey)
                                          .Distinct()
                                          .Join(
                                              v.LayoutEx.File.Where(
                                                  lf2 => lf2.Type.Equals("diskDescriptor", StringComparison.OrdinalIgnoreCase)),
                                              c1 => c1,
                                              lf3 => lf3.Key,
                                              (_, lf4) => lf4.Name)
                                          .First()
                                  }).ToArray();

                VimClient client = connection.Client;
                Utility.FillFromVMProperties(vmName, result, client, props);
            }
        }

        /// <summary>
        /// Reports network throughput as one averaged value.
        /// </summary>
        class NetUsagePerfQuery : ParamQueryBase
        {
            private static readonly string name = "NetUsage";
            public NetUsagePerfQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                VimClient client = connection.Client;
                // Follows the CPU selection, except that an Instance made only of whitespace also
                // counts as blank here.
                Func<MetricCounterInfo, bool> seriesCondition = mc => mc.Counter.GroupInfo.Key == "net" &&
                                                                mc.Counter.UnitInfo.Key == "kiloBytesPerSecond" &&
                                                                mc.Counter.NameInfo.Key == "usage" &&
                                                                string.IsNullOrWhiteSpace(mc.Metric.Instance);
                // The counter is already in kilobytes per second, so the average is only rounded,
                // half to even: 12.4 gives 12, and 12.5 also gives 12.
                Func<IEnumerable<long>, int> aggrFunc = p => (int)Math.Round(p.Average());
                Utility.FillFromPerfCounter(vmName, result, client, connection.PerfManager, seriesCondition, aggrFunc);
            }
        }

        class NicAddrParamQuery : ParamQueryBase
        {
            private static readonly string name = "NicAddresses";

            public NicAddrParamQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            /// <summary>
            /// Returns the MAC addresses of all the VM's Ethernet cards, ordered by device label
            /// with the default string comparer. Under that ordering "Network adapter 10" sorts
            /// before "Network adapter 2".
            /// </summary>
            protected override void PerformQuery(string vmName, Result result)
            {
                // To avoid ambiguity specifying VM could use Moref string such as 'VirtualMachine-vm-51'.
                // For hosts use 'HostSystem-host-7'.

                Func<VirtualMachine, Array> props = v => v.Config.Hardware.Device.Where(d => d is VirtualEthernetCard)
                        .Cast<VirtualEthernetCard>()
                        .OrderBy(nic => nic.DeviceInfo.Label)
                        .Select(nic => nic.MacAddress).ToArray();

                VimClient client = connection.Client;
                Utility.FillFromVMProperties(vmName, result, client, props);
            }
        }

        /// <summary>
        /// Gives active memory as a percentage of the configured memory, one value per returned
        /// sample rather than a single average.
        /// </summary>
        class RamActivePercentagePerfQuery : ParamQueryBase
        {
            private static readonly string name = "RAMActivePercentage";
            /// <summary>
            /// The placeholder receives the whole target string, so a host target reads "VM
            /// 'host:esx01' is not running."
            /// </summary>
            private static readonly string vmNotRunningMessage = "VM '{0}' is not running.";

            public RamActivePercentagePerfQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                VimClient client = connection.Client;
                Func<MetricCounterInfo, bool> seriesCondition = mc => mc.Counter.GroupInfo.Key == "mem" &&
                                                                mc.Counter.UnitInfo.Key == "kiloBytes" &&
                                                                mc.Counter.NameInfo.Key == "active";
                VirtualMachine vm = null;
                HostSystem host = null;
                // Without the prefix the target is looked up as a VM. With it, the remainder names
                // a host, and an empty remainder uses the GetHost overload that takes no name,
                // just as in DatastoreQuery.
                if (!vmName.StartsWith("host:", StringComparison.OrdinalIgnoreCase))
                {
                    vm = Utility.GetVirtualMachine(vmName, client);
                }
                else
                {
                    var hostName = vmName.Substring(5);
                    host = string.IsNullOrEmpty(hostName) ? Utility.GetHost(client) : Utility.GetHost(hostName, client);
                }

                // At most one of vm and host is set, and each conditional below tests vm first.
                if (vm != null || host != null)
                {
                    // The ceiling is in megabytes either way: a VM's configured MemoryMB, or the
                    // host's MemorySize in bytes divided twice by 1024, so 68719476736 bytes give
                    // 65536.
                    var maxMem = vm != null ? vm.Config.Hardware.MemoryMB : host.Hardware.MemorySize / 1024 / 1024;
                    
                    var data = Utility.GetPerfCounter(vm != null ? vm.MoRef : host.MoRef, client, connection.PerfManager,
                                                       seriesCondition);
                    // An empty sample sequence is reported with the not-running message, even when
                    // the target is a host.
                    if (data.Count() == 0)
                    {
                        result.Success = false;
                        result.ErrorMessage = String.Format(vmNotRunningMessage, vmName);
                    }
                    else
                    {
                        result.Success = true;
                        // The samples are in kilobytes, so the ceiling is scaled to kilobytes
                        // before dividing. A 4096 MB VM with 1048576 KB active gives 1048576 /
                        // 4194304 * 100 = 25.
                        result.Data = data
                                .Select(c => (int)Math.Round(c / (maxMem * 1024.0) * 100)).ToArray();
                    }
                }
                else
                {
                    // A VM or host that cannot be found is not an error here: the result stays
                    // successful and carries an empty int array.
                    result.Success = true;
                    result.Data = new int[0];
                }
            }
        }

        /// <summary>
        /// Reports active memory in megabytes, averaged over the returned samples.
        /// </summary>
        class RamActivePerfQuery : ParamQueryBase
        {
            private static readonly string name = "RAMActive";

            public RamActivePerfQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                VimClient client = connection.Client;
                Func<MetricCounterInfo, bool> seriesCondition = mc => mc.Counter.GroupInfo.Key == "mem" &&
                                                                mc.Counter.UnitInfo.Key == "kiloBytes" &&
                                                                mc.Counter.NameInfo.Key == "active";
                // Averages the kilobyte samples and divides by 1024: an average of 2097152 KB
                // gives 2048.
                Func<IEnumerable<long>, int> aggrFunc = p => (int)Math.Round(p.Average() / 1024);
                Utility.FillFromPerfCounter(vmName, result, client, connection.PerfManager, seriesCondition, aggrFunc);
            }
        }

        /// <summary>
        /// Reads the configured memory size rather than a counter, returning a one-element array
        /// that holds MemoryMB.
        /// </summary>
        class RamParamQuery : ParamQueryBase
        {
            private static readonly string name = "RAM";
            public RamParamQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                // Works only for VMs. There is nothing there for hosts.
                Func<VirtualMachine, Array> props = v => new[] {v.Config.Hardware.MemoryMB};

                VimClient client = connection.Client;
                Utility.FillFromVMProperties(vmName, result, client, props);
            }
        }

        /// <summary>
        /// Follows the same flow as RamActivePercentagePerfQuery, and only the counter name differs
        /// ("consumed" instead of "active"). The two classes must change together if the scaling or
        /// the empty cases change.
        /// </summary>
        class RamPercentagePerfQuery : ParamQueryBase
        {
            private static readonly string name = "RAMPercentage";
            private static readonly string vmNotRunningMessage = "VM '{0}' is not running.";

            public RamPercentagePerfQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                VimClient client = connection.Client;
                Func<MetricCounterInfo, bool> seriesCondition = mc => mc.Counter.GroupInfo.Key == "mem" &&
                                                                mc.Counter.UnitInfo.Key == "kiloBytes" &&
                                                                mc.Counter.NameInfo.Key == "consumed";
                VirtualMachine vm = null;
                HostSystem host = null;
                if (!vmName.StartsWith("host:", StringComparison.OrdinalIgnoreCase))
                {
                    vm = Utility.GetVirtualMachine(vmName, client);
                }
                else
                {
                    var hostName = vmName.Substring(5);
                    host = string.IsNullOrEmpty(hostName) ? Utility.GetHost(client) : Utility.GetHost(hostName, client);
                }

                if (vm != null || host != null)
                {
                    var maxMem = vm != null ? vm.Config.Hardware.MemoryMB : host.Hardware.MemorySize/1024/1024;
                
                    var data = Utility.GetPerfCounter(vm != null ? vm.MoRef : host.MoRef , client, connection.PerfManager,
                                                       seriesCondition);
                    if (data.Count() == 0)
                    {
                        result.Success = false;
                        result.ErrorMessage = String.Format(vmNotRunningMessage, vmName);
                    }
                    else
                    {
                        result.Success = true;
                        // A worked case: an 8192 MB VM with 6291456 KB consumed gives 6291456 /
                        // 8388608 * 100 = 75.
                        result.Data = data
                                .Select(c => (int)Math.Round(c / (maxMem * 1024.0) * 100)).ToArray();
                    }
                }
                else
                {
                    result.Success = true;
                    result.Data = new int[0];
                }
            }
        }

        /// <summary>
        /// Reports consumed memory in megabytes as one averaged value.
        /// </summary>
        class RamUsagePerfQuery : ParamQueryBase
        {
            private static readonly string name = "RAMUsage";
            public RamUsagePerfQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                VimClient client = connection.Client;
                Func<MetricCounterInfo, bool> seriesCondition = mc => mc.Counter.GroupInfo.Key == "mem" &&
                                                                mc.Counter.UnitInfo.Key == "kiloBytes" &&
                                                                mc.Counter.NameInfo.Key == "consumed";

                // Uses the same scaling as RAMActive on the consumed counter: an average of
                // 1536000 KB gives 1500.
                Func<IEnumerable<long>, int> aggrFunc = p => (int)Math.Round(p.Average() / 1024);
                Utility.FillFromPerfCounter(vmName, result, client, connection.PerfManager, seriesCondition, aggrFunc);
            }
        }

        /// <summary>
        /// Lists the VM's snapshots by name and creation time.
        /// </summary>
        class SnapshotsParamQuery : ParamQueryBase
        {
            private static readonly string name = "Snapshots";

            public SnapshotsParamQuery(VmWConnection connection) : base(connection) { }

            public override string Name { get { return name; } }

            protected override void PerformQuery(string vmName, Result result)
            {
                Func<VirtualMachine, Array> props = v =>
                {
                    // A VM with no snapshot info, no root list or an empty list yields an empty
                    // SnapshotData array, so the query still succeeds with no entries.
                    if (v.Snapshot == null || v.Snapshot.RootSnapshotList == null || v.Snapshot.RootSnapshotList.Length <= 0)
                    {
                        return new SnapshotData[0];
                    }
                    // Each root tree is expanded by Utility.GetDescendants into one flat sequence.
                    // The sequence is sorted by creation time, oldest first, whatever each
                    // snapshot's place in the tree, and only the date and name are kept.
                    return v.Snapshot.RootSnapshotList.SelectMany(s => Utility.GetDescendants(s))
                    .OrderBy(s => s.CreateTime)
                    .Select(s =>
                                new SnapshotData
                                    {
                                        DateTaken = s.CreateTime,
                                        Name = s.Name
                                    }).ToArray();
                };

                VimClient client = connection.Client;
                Utility.FillFromVMProperties(vmName, result, client, props);
            }
        }
    }
}
