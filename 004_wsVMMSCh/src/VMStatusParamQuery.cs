/*
 * Reads a VM's EnabledState over WMI and stores each matching value, converted to VMStatus and
 * then to text, in the result's Data array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh
{
    //--------------------------------------------------------------
    /// <summary>
    /// Implementation of parameter query for VM status.
    /// </summary>
    //--------------------------------------------------------------
    internal class VMStatusParamQuery : ParamQueryBase
    {
        private static readonly string vmStatusQueryTemplate =
            "select EnabledState from Msvm_ComputerSystem where Name='{0}'";

        /// <summary>
        /// One static list, shared by all instances and returned unchanged by SupportedVersions.
        /// </summary>
        private static readonly List<int> versions = 
            new List<int>() { 1, 2 };


        public VMStatusParamQuery(WMIConnection wmiConnection) : base(wmiConnection)
        {
        }

        private static string name = "VMStatus";

        public override string Name
        {
            get
            {
                return name;
            }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope)
        {
            // Doubling backslashes first keeps the backslash added before a quote from being
            // doubled; null is treated as an empty identifier.
            var safeGuid = (vmGuid ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var queryString = string.Format(vmStatusQueryTemplate, safeGuid);
            // Enum ToString gives the member name for a defined state and the plain number
            // otherwise.
            result.Data = Utilities
                .GetEntries(
                    scope, queryString, obj => ((VMStatus)obj["EnabledState"]).ToString())
                .Cast<object>().ToArray();
        }

        public override List<int> SupportedVersions
        {
            get
            {
                return versions;
            }
        }
    }
}
