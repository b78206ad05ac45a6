// Stands in for Azure itself and its sign-in service: subscriptions with their accounts, VMs and
// metric values held in memory, filled by tests and the example through Cloud's setup API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Azure.Insights.Models;
using Microsoft.Azure.Management.Compute.Models;

namespace Microsoft.Azure
{
    /// <summary>Setup API and state of the stand-in cloud.</summary>
    public static class Cloud
    {
        internal class Subscription
        {
            public string Tenant, Client, User, Password;
            public List<VirtualMachine> VMs = new List<VirtualMachine>();
        }

        internal static readonly Dictionary<string, Subscription> Subscriptions =
            new Dictionary<string, Subscription>(StringComparer.OrdinalIgnoreCase);
        // Sign-in token -> the account ("tenant\nuser") it was issued to.
        internal static readonly ConcurrentDictionary<string, string> Tokens = new ConcurrentDictionary<string, string>();
        // "resource id|metric name" -> values.
        static readonly Dictionary<string, List<MetricValue>> metrics =
            new Dictionary<string, List<MetricValue>>(StringComparer.OrdinalIgnoreCase);

        public static void Clear()
        {
            Subscriptions.Clear();
            Tokens.Clear();
            metrics.Clear();
        }

        public static void AddSubscription(string id, string tenant, string client, string user, string password)
        {
            Subscriptions[id] = new Subscription { Tenant = tenant, Client = client, User = user, Password = password };
        }

        /// <summary>Adds a VM; statuses are the display statuses of its instance view.</summary>
        public static VirtualMachine AddVM(string subscription, string group, string name, string location,
            string size, string provisioningState, params string[] statuses)
        {
            var vm = new VirtualMachine
            {
                Id = Id(subscription, group, name),
                Name = name,
                Location = location,
                ProvisioningState = provisioningState,
                HardwareProfile = new HardwareProfile { VirtualMachineSize = size },
                InstanceView = new VirtualMachineInstanceView
                {
                    Statuses = statuses.Select(s => new InstanceViewStatus { DisplayStatus = s }).ToList()
                }
            };
            Subscriptions[subscription].VMs.Add(vm);
            return vm;
        }

        public static void AddMetric(VirtualMachine vm, string metric, DateTime timestamp, double? maximum)
        {
            if (!metrics.TryGetValue(vm.Id + "|" + metric, out var values))
                metrics[vm.Id + "|" + metric] = values = new List<MetricValue>();
            values.Add(new MetricValue { Timestamp = timestamp, Maximum = maximum });
        }

        internal static string Id(string subscription, string group, string name)
        {
            return $"/subscriptions/{subscription}/resourceGroups/{group}/providers/Microsoft.Compute/virtualMachines/{name}";
        }

        /// <summary>The VMs of the credentials' subscription, if its account holds the token.</summary>
        internal static List<VirtualMachine> VMs(TokenCloudCredentials credentials)
        {
            // Tokens in this stub never expire, unlike real Azure sign-in tokens. An unknown
            // subscription, an unknown token, or a token issued to another account all give the
            // same not-found CloudException.
            if (!Subscriptions.TryGetValue(credentials.SubscriptionId, out var s) ||
                !Tokens.TryGetValue(credentials.Token, out var account) || account != s.Tenant + "\n" + s.User)
                throw new CloudException($"The subscription '{credentials.SubscriptionId}' could not be found.");
            return s.VMs;
        }

        internal static VirtualMachine Find(TokenCloudCredentials credentials, string id)
        {
            return VMs(credentials).FirstOrDefault(vm => string.Equals(vm.Id, id, StringComparison.OrdinalIgnoreCase))
                ?? throw new CloudException($"ResourceNotFound: The Resource '{id}' was not found.");
        }

        internal static IList<MetricValue> Metrics(TokenCloudCredentials credentials, string id, string metric, DateTime start, DateTime end)
        {
            return metrics.TryGetValue(Find(credentials, id).Id + "|" + metric, out var values)
                ? values.Where(v => v.Timestamp >= start && v.Timestamp <= end).ToList()
                : new List<MetricValue>();
        }
    }

    /// <summary>The sign-in step: a token for an account of a tenant and client application.</summary>
    public static class SignIn
    {
        public static string AcquireToken(string tenantId, string clientId, string userName, string password)
        {
            // The sign-in only succeeds for a tenant, client, user and password combination
            // registered together through AddSubscription.
            if (!Cloud.Subscriptions.Values.Any(s => s.Tenant == tenantId && s.Client == clientId &&
                                                     s.User == userName && s.Password == password))
                throw new CloudException("Sign-in refused: invalid username or password.");
            var token = Guid.NewGuid().ToString("N");
            Cloud.Tokens[token] = tenantId + "\n" + userName;
            return token;
        }
    }

    /// <summary>What the management clients take: a subscription and a sign-in token.</summary>
    public class TokenCloudCredentials
    {
        public TokenCloudCredentials(string subscriptionId, string token)
        {
            SubscriptionId = subscriptionId;
            Token = token;
        }

        internal string SubscriptionId { get; }

        internal string Token { get; }
    }

    public class CloudException : Exception
    {
        internal CloudException(string message) : base(message) { }
    }
}
