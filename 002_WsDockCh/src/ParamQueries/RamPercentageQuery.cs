/*
 * Reports memory use as a whole-number percentage of the memory limit, through GetRamValue from
 * RamQueryBase.
 */
using System;
using WsDockCh.Model;
namespace WsDockCh.ParamQueries
{
    internal class RamPercentageQuery : RamQueryBase
    {
        private static readonly string name = "RAMPercentage";
        
        public RamPercentageQuery(DockerConnection connection) : base(connection)
        {
        }

        public override string Name
        {
            get { return name; }
        }

        protected override void PerformQuery(string containerName, Result result)
        {
            // The cast to double avoids integer division, which would give 0; usage of 256 MiB
            // against a 1024 MiB limit gives 25.
            Func<Stats, double> dataFunc = x => Math.Round((double)x.memory_stats.usage / x.memory_stats.limit * 100);
            GetRamValue(containerName, result, dataFunc);
        }
    }
}
