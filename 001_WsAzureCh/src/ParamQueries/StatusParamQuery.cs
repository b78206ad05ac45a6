/*
 * Reads a VM's instance view through the compute management client. The display text of each
 * status becomes the result data, and a badly formed VM name turns into an error result instead.
 */
using Microsoft.Azure.Management.Compute;
using Microsoft.Azure.Management.Compute.Models;
using System;
using System.Linq;

namespace WsAzureCh.ParamQueries
{
    class StatusParamQuery : ParamQueryBase
    {
        private static readonly string name = "Status";

        public StatusParamQuery(AzureConnection connection)
            : base(connection)
        {
        }

        public override string Name
        {
            get { return name; }
        }

        protected override void PerformQuery(string vmName, Result result)
        {
            var client = this.connection.GetClient();

            // The name must be "group\vm". For example, "rg1\web01" gives resource group rg1 and
            // VM web01, while "web01" or "a\b\c" make the check below fail before Azure is called.
            var po = vmName.Split('\\');

            if (po.Length != 2)
            {
                result.Success = false;
                result.ErrorMessage = "VM name should have <Resource Group>\\<VM Name> pattern.";
                return;
            }
            var resourceGroup = po[0];
            var vm = po[1];

            var r = client.VirtualMachines.GetWithInstanceView(resourceGroup, vm);

            var lastInst = r.VirtualMachine;
            // One string per status, kept in the order the instance view lists them.
            result.Data = lastInst.InstanceView.Statuses.Select(s => s.DisplayStatus).ToArray();
        }
    }
}
