/*
 * Reports a VM's memory use from the "\Memory\UsedMemory" performance counter. It takes each
 * metric value's maximum and divides it by 1024 twice.
 */
using Microsoft.Azure.Insights.Models;
using System;

namespace WsAzureCh.ParamQueries
{
    class RamUsageQuery : InsightsQueryBase
    {
        private static readonly string name = "RAMUsage";

        public RamUsageQuery(AzureConnection connection)
            : base(connection)
        {

        }

        public override string Name
        {
            get { return name; }
        }

        protected override string CounterName
        {
            get { return @"\Memory\UsedMemory"; }
        }

        protected override Func<MetricValue, double?> SelectorFunc
        {
            get { return mv => mv.Maximum; }
        }

        protected override Func<double?, double> ResultFunc
        {
            // Lifted division keeps null as null, so a missing maximum gives 0; for example,
            // 2147483648 becomes 2048.
            get { return x => (x / 1024d / 1024d) ?? 0; }
        }
    }
}
