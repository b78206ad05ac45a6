/*
 * Reports the container's current memory use in whole mebibytes through RamQueryBase.GetRamValue.
 */
using System;
using WsDockCh.Model;

namespace WsDockCh.ParamQueries
{
    internal class RamUsageQuery : RamQueryBase
    {
        private static readonly string name = "RAMUsage";

        public RamUsageQuery(DockerConnection connection) : base(connection)
        {
        }

        public override string Name
        {
            get { return name; }
        }

        protected override void PerformQuery(string containerName, Result result)
        {
            // Both integer divisions truncate, so 5,767,168 bytes (5.5 MiB) gives 5, and any use
            // under 1 MiB gives 0.
            Func<Stats, long> dataFunc = x => (x.memory_stats.usage / 1024 / 1024);
            GetRamValue(containerName, result, dataFunc);
        }
    }
}
