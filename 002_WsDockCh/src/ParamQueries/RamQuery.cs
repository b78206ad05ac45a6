/*
 * Reports the container's memory limit in whole mebibytes through RamQueryBase.GetRamValue.
 */
using System;
using WsDockCh.Model;

namespace WsDockCh.ParamQueries
{
    internal class RamQuery : RamQueryBase
    {
        private static readonly string name = "RAM";

        public RamQuery(DockerConnection connection) : base(connection)
        {
        }

        public override string Name
        {
            get { return name; }
        }

        protected override void PerformQuery(string containerName, Result result)
        {
            // Integer division truncates, so a limit of 2,147,483,648 bytes gives 2048 and one of
            // 1.5 MiB gives 1.
            Func<Stats, long> dataFunc = x => (x.memory_stats.limit / 1024 / 1024);
            GetRamValue(containerName, result, dataFunc);
        }

    }
}
