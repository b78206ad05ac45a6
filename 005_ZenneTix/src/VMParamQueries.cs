/*
 * Two VM queries that differ only in the value they take from the VM's runtime info; each hands a
 * selector to Utility.FillFromVMProperties, which looks the VM up by name or MoRef string and
 * fails the result when it is missing.
 */
using System;
using VMware.Vim;

namespace ZenneTix.ParamQueries
{
    class VMStatusParamQuery : ParamQueryBase
    {
        private static readonly string name = "VMStatus";
        public VMStatusParamQuery(VmWConnection connection) : base(connection) { }

        public override string Name { get { return name; } }

        protected override void PerformQuery(string vmName, Result result)
        {
            // The power state's name, such as "poweredOn".
            Func<VirtualMachine, Array> props = v => new[] { v.Runtime.PowerState.ToString() };

            VimClient client = connection.Client;
            // Data becomes a one-element string array.
            Utility.FillFromVMProperties(vmName, result, client, props);
        }
    }

    class UptimeParamQuery : ParamQueryBase
    {
        private static readonly string name = "VMUptime";
        public UptimeParamQuery(VmWConnection connection) : base(connection) { }

        public override string Name { get { return name; } }

        /// <summary>
        /// Data is a one-element uint array, the literal 0 converting to uint; the cast truncates,
        /// so a boot 90.7 s ago gives 90, and BootTime goes to UTC to compare with UtcNow.
        /// </summary>
        protected override void PerformQuery(string vmName, Result result)
        {
            // Whole seconds since the VM was powered on; a VM that is not on has no boot time
            // and gives 0.
            Func<VirtualMachine, Array> props = v => new[]
            {
                v.Runtime.BootTime.HasValue
                    ? (uint)(DateTime.UtcNow - v.Runtime.BootTime.Value.ToUniversalTime()).TotalSeconds
                    : 0
            };

            VimClient client = connection.Client;
            Utility.FillFromVMProperties(vmName, result, client, props);
        }
    }
}
