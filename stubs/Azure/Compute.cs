// Stands in for the old Azure compute management library (Microsoft.Azure.Management.Compute):
// the client and VM models the checker reads, answered from Cloud's in-memory state.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Azure.Management.Compute.Models;

namespace Microsoft.Azure.Management.Compute
{
    public class ComputeManagementClient
    {
        public ComputeManagementClient(TokenCloudCredentials credentials)
        {
            VirtualMachines = new VirtualMachineOperations(credentials);
        }

        public VirtualMachineOperations VirtualMachines { get; }
    }

    public class VirtualMachineOperations
    {
        private readonly TokenCloudCredentials credentials;

        internal VirtualMachineOperations(TokenCloudCredentials credentials)
        {
            this.credentials = credentials;
        }

        public VirtualMachineGetResponse GetWithInstanceView(string resourceGroupName, string vmName)
        {
            var id = Cloud.Id(credentials.SubscriptionId, resourceGroupName, vmName);
            return new VirtualMachineGetResponse { VirtualMachine = Cloud.Find(credentials, id) };
        }

        /// <summary>Every VM of the subscription.</summary>
        public IList<VirtualMachine> ListAll()
        {
            return Cloud.VMs(credentials).ToList();
        }
    }
}

namespace Microsoft.Azure.Management.Compute.Models
{
    public class VirtualMachineGetResponse
    {
        public VirtualMachine VirtualMachine { get; set; }
    }

    /// <summary>
    /// Only the properties the checker reads are present; the real model has many more, such as its
    /// storage and OS profiles.
    /// </summary>
    public class VirtualMachine
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Location { get; set; }

        public string ProvisioningState { get; set; }

        public HardwareProfile HardwareProfile { get; set; }

        public VirtualMachineInstanceView InstanceView { get; set; }
    }

    public class HardwareProfile
    {
        public string VirtualMachineSize { get; set; }
    }

    public class VirtualMachineInstanceView
    {
        public IList<InstanceViewStatus> Statuses { get; set; }
    }

    public class InstanceViewStatus
    {
        public string DisplayStatus { get; set; }
    }
}
