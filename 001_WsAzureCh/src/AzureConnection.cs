/*
 * Wraps one Azure subscription. The token is fetched once from the stored properties and shared by
 * the compute and Insights clients, and each client is also built on first use and then reused.
 * The queries are built with a reference back to this object so they can reach those clients.
 * Query looks them up by exact key. EnumVMs runs the VM listing on a pool task and gives up after
 * the timeout.
 */
using Microsoft.Azure;
using Microsoft.Azure.Insights;
using Microsoft.Azure.Management.Compute;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WsAzureCh.ParamQueries;

namespace WsAzureCh
{
    /// <summary>
    /// One subscription: signs in on first use, keeps the compute and Insights clients and the
    /// queries it answers, by lower-cased name.
    /// </summary>
    internal class AzureConnection
    {
        private readonly ConnectionProperties properties;
        private readonly Dictionary<string, IParamQuery> queries;
        private TokenCloudCredentials credentials;
        private ComputeManagementClient client;
        private InsightsClient insightsClient;

        public AzureConnection(ConnectionProperties properties)
        {
            this.properties = properties;
            // Keys are lower-cased but compared case-sensitively, so Query finds "status" but not
            // "Status". Two names that differ only in case would make ToDictionary throw.
            this.queries = new IParamQuery[] { new StatusParamQuery(this), new RamUsageQuery(this) }
                .ToDictionary(q => q.Name.ToLowerInvariant());
        }

        public string SubscriptionID
        {
            get { return properties.SubscriptionID; }
        }

        private TokenCloudCredentials Credentials()
        {
            // The first call signs in and stores the credentials. Later calls, from either client,
            // return the same object for the life of this connection.
            return credentials ?? (credentials = new TokenCloudCredentials(properties.SubscriptionID,
                SignIn.AcquireToken(properties.TenantID, properties.ClientID, properties.Username, properties.Password)));
        }

        public ComputeManagementClient GetClient()
        {
            return client ?? (client = new ComputeManagementClient(Credentials()));
        }

        public InsightsClient GetInsightsClient()
        {
            return insightsClient ?? (insightsClient = new InsightsClient(Credentials()));
        }

        /// <summary>
        /// Throws a TimeoutException when the listing takes longer than timeout seconds.
        /// </summary>
        public Array EnumVMs(int timeout)
        {
            // Listing and mapping both run inside the task, so the timeout covers the whole
            // enumeration and not just the first request.
            var task = Task.Run(() => GetClient().VirtualMachines.ListAll().Select(vm => new VMEntry
            {
                Name = Util.GetFullVMName(vm),
                ProvisioningState = vm.ProvisioningState,
                Location = vm.Location,
                MachineSize = vm.HardwareProfile.VirtualMachineSize
            }).ToArray());
            // WaitAny returns -1 when the time runs out. The task is not cancelled and keeps
            // running after the exception is thrown.
            if (Task.WaitAny(new Task[] { task }, TimeSpan.FromSeconds(timeout)) < 0)
            {
                throw new TimeoutException("Operation was timeouted");
            }

            // GetAwaiter().GetResult() rethrows the task's own exception rather than wrapping it
            // in an AggregateException.
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Unknown names give a failed result, since callers receive results over COM.
        /// </summary>
        public IResult Query(string query, string vmName)
        {
            IParamQuery paramQuery;
            // An exact, case-sensitive match against the lower-cased keys.
            if (!queries.TryGetValue(query, out paramQuery))
            {
                return new Result { Success = false, Query = query, ErrorMessage = "Unknown query" };
            }

            return paramQuery.Execute(vmName);
        }
    }
}
