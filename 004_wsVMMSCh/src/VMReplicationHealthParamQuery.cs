/*
 * Reads a VM's replication health over WMI and reports each matching value as the name of its
 * VMReplicationHealth member; for example, 2 gives "Warning".
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh
{
    //--------------------------------------------------------------
    /// <summary>
    /// Implementation of parameter query for VM replication health.
    /// </summary>
    //--------------------------------------------------------------
    internal class VMReplicationHealthParamQuery : ParamQueryBase
    {
        private static readonly string vmReplicationHealthQueryTemplate =
            "select ReplicationHealth from Msvm_ComputerSystem where Name='{0}'";


        public VMReplicationHealthParamQuery(WMIConnection wmiConnection) : base(wmiConnection)
        {
        }

        public override string Name
        {
            get
            {
                return "VMReplicationHealth";
            }
        }

        public override List<int> SupportedVersions
        {
            get
            {
                // A new list is built on each call, so a caller can change it without affecting
                // later calls.
                return new List<int>() { 1, 2 };
            }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope)
        {
            // Backslashes are escaped before quotes, so a quote's new backslash is not escaped
            // twice.
            var safeGuid = (vmGuid ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var queryString = string.Format(vmReplicationHealthQueryTemplate, safeGuid);
            // The raw property is unboxed to the enum; a number outside 0 to 3 would print as its
            // digits.
            result.Data = Utilities
                .GetEntries(
                    scope, queryString, obj => ((VMReplicationHealth)obj["ReplicationHealth"]).ToString())
                .Cast<object>().ToArray();
        }
    }
}
