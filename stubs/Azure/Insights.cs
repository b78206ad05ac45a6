// Stands in for the old Azure Insights (metrics) library (Microsoft.Azure.Insights): a client that
// returns a resource's metric values from Cloud's in-memory state.
using System;
using System.Collections.Generic;
using Microsoft.Azure.Insights.Models;

namespace Microsoft.Azure.Insights
{
    public class InsightsClient
    {
        private readonly TokenCloudCredentials credentials;

        public InsightsClient(TokenCloudCredentials credentials)
        {
            this.credentials = credentials;
        }

        /// <summary>Values of the named metric of a resource, timestamped from startTime to endTime.</summary>
        public IList<MetricValue> GetMetricValues(string resourceUri, string metricName, DateTime startTime, DateTime endTime)
        {
            return Cloud.Metrics(credentials, resourceUri, metricName, startTime, endTime);
        }
    }
}

namespace Microsoft.Azure.Insights.Models
{
    public class MetricValue
    {
        public DateTime Timestamp { get; set; }

        public double? Maximum { get; set; }
    }
}
