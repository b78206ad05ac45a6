using Microsoft.Azure.Insights.Models;
using System;
using System.Linq;

namespace WsAzureCh.ParamQueries
{
    /// <summary>
    /// A query on one Insights metric of the VM: its latest value of the last hour, picked by
    /// SelectorFunc and converted by ResultFunc.
    /// </summary>
    abstract class InsightsQueryBase : ParamQueryBase
    {
        protected InsightsQueryBase(AzureConnection connection)
            : base(connection)
        {
        }

        protected abstract string CounterName { get; }

        protected abstract Func<MetricValue, double?> SelectorFunc { get; }

        protected abstract Func<double?, double> ResultFunc { get; }

        protected override void PerformQuery(string vmName, Result result)
        {
            // "group\vm" becomes the VM's resource ID.
            var resourceUri = string.Format("/subscriptions/{0}/resourceGroups/{1}", connection.SubscriptionID,
                vmName.Replace("\\", "/providers/Microsoft.Compute/virtualMachines/"));
            var end = DateTime.UtcNow;
            var latest = connection.GetInsightsClient()
                .GetMetricValues(resourceUri, CounterName, end.AddHours(-1), end)
                .OrderBy(v => v.Timestamp).LastOrDefault();
            // No value in the window counts as a missing value.
            result.Data = new[] { ResultFunc(latest == null ? null : SelectorFunc(latest)) };
        }
    }
}
