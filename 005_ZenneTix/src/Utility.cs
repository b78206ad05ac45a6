using System;
using System.Collections.Generic;
using System.Linq;
using VMware.Vim;

namespace ZenneTix
{
    /// <summary>
    /// A performance series that a query's series condition looks at: the counter and the metric
    /// (its instance, empty for the whole object).
    /// </summary>
    class MetricCounterInfo
    {
        public PerfCounterInfo Counter { get; set; }
        public PerfMetricId Metric { get; set; }
    }

    /// <summary>
    /// Lookups of VMs and hosts and the result filling shared by the queries.
    /// </summary>
    static class Utility
    {
        private static readonly string vmNotFoundMessage = "VM '{0}' was not found.";
        private static readonly string vmNotRunningMessage = "VM '{0}' is not running.";

        // Real-time statistics come every 20 seconds; the latest 3 samples cover the last minute.
        private const int realTimeInterval = 20;
        private const int latestSamples = 3;

        /// <summary>
        /// By name, or by a MoRef string such as 'VirtualMachine-vm-51'; null when there is none.
        /// </summary>
        public static VirtualMachine GetVirtualMachine(string name, VimClient client)
        {
            return GetEntity<VirtualMachine>(name, client);
        }

        /// <summary>
        /// By name, or by a MoRef string such as 'HostSystem-host-7'; null when there is none.
        /// </summary>
        public static HostSystem GetHost(string name, VimClient client)
        {
            return GetEntity<HostSystem>(name, client);
        }

        /// <summary>
        /// The first host: the only one on an ESXi server.
        /// </summary>
        public static HostSystem GetHost(VimClient client)
        {
            return client.FindEntityViews(typeof(HostSystem), null, null, null).Cast<HostSystem>().FirstOrDefault();
        }

        private static T GetEntity<T>(string name, VimClient client) where T : EntityViewBase
        {
            var type = typeof(T).Name;
            if (name.StartsWith(type + "-"))
                return client.GetView(new ManagedObjectReference { Type = type, Value = name.Substring(type.Length + 1) }, null) as T;
            return client.FindEntityViews(typeof(T), null, null, null).Cast<T>().FirstOrDefault(e => e.Name == name);
        }

        /// <summary>
        /// The latest real-time samples of every series of the object that seriesCondition picks;
        /// none for an object without live data, such as a powered-off VM.
        /// </summary>
        public static IEnumerable<long> GetPerfCounter(ManagedObjectReference moRef, VimClient client, PerformanceManager perfManager,
            Func<MetricCounterInfo, bool> seriesCondition)
        {
            var counters = perfManager.PerfCounter.ToDictionary(c => c.Key);
            var metrics = perfManager.QueryAvailablePerfMetric(moRef, null, null, realTimeInterval)
                .Select(m => new MetricCounterInfo { Counter = counters[m.CounterId], Metric = m })
                .Where(seriesCondition)
                .Select(mc => mc.Metric).ToArray();
            if (metrics.Length == 0)
                return new long[0];

            var spec = new PerfQuerySpec { Entity = moRef, MetricId = metrics, IntervalId = realTimeInterval, MaxSample = latestSamples };
            return perfManager.QueryPerf(new[] { spec }).OfType<PerfEntityMetric>()
                .SelectMany(em => em.Value).OfType<PerfMetricIntSeries>()
                .SelectMany(s => s.Value).ToArray();
        }

        /// <summary>
        /// One value, aggrFunc of the samples, for a VM or a "host:"/"host:name" target. As in the
        /// RAM percentage queries, no samples means the target is not running and an unknown
        /// target gives no data.
        /// </summary>
        public static void FillFromPerfCounter(string vmName, Result result, VimClient client, PerformanceManager perfManager,
            Func<MetricCounterInfo, bool> seriesCondition, Func<IEnumerable<long>, int> aggrFunc)
        {
            EntityViewBase entity;
            if (vmName.StartsWith("host:", StringComparison.OrdinalIgnoreCase))
            {
                var hostName = vmName.Substring(5);
                entity = string.IsNullOrEmpty(hostName) ? GetHost(client) : GetHost(hostName, client);
            }
            else
            {
                entity = GetVirtualMachine(vmName, client);
            }

            if (entity == null)
            {
                result.Data = new int[0];
                return;
            }

            var data = GetPerfCounter(entity.MoRef, client, perfManager, seriesCondition).ToArray();
            if (data.Length == 0)
            {
                result.Success = false;
                result.ErrorMessage = String.Format(vmNotRunningMessage, vmName);
                return;
            }
            result.Data = new[] { aggrFunc(data) };
        }

        /// <summary>
        /// Data is props of the VM; an unknown VM fails the result.
        /// </summary>
        public static void FillFromVMProperties(string vmName, Result result, VimClient client, Func<VirtualMachine, Array> props)
        {
            var vm = GetVirtualMachine(vmName, client);
            if (vm == null)
            {
                result.Success = false;
                result.ErrorMessage = String.Format(vmNotFoundMessage, vmName);
                return;
            }
            result.Data = props(vm);
        }

        /// <summary>
        /// The snapshot and all snapshots under it.
        /// </summary>
        public static IEnumerable<VirtualMachineSnapshotTree> GetDescendants(VirtualMachineSnapshotTree snapshot)
        {
            return new[] { snapshot }.Concat((snapshot.ChildSnapshotList ?? new VirtualMachineSnapshotTree[0]).SelectMany(GetDescendants));
        }
    }
}
