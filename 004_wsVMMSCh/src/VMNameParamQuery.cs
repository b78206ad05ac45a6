/*
 * Looks up a VM's display name over WMI: PerformQuery builds a WQL query on Msvm_ComputerSystem
 * from the VM identifier and stores every matching ElementName, as a string, in the result's Data
 * array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh
{
    //--------------------------------------------------------------
    /// <summary>
    /// Parameter query that returns name of VM.
    /// </summary>
    //--------------------------------------------------------------
    internal class VMNameParamQuery : ParamQueryBase
    {
        private static readonly string vmNameQueryTemplate =
            "select ElementName from Msvm_ComputerSystem where Name='{0}'";

        private static readonly List<int> versions = 
            new List<int>() { 1, 2 };

        public VMNameParamQuery(WMIConnection wmiConnection) : base(wmiConnection)
        {
        }

        private static string name = "VMName";

        public override string Name
        {
            get
            {
                return name;
            }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not doubled again; a'b becomes a\'b, and null becomes an empty identifier.
            var safeGuid = (vmGuid ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var queryString = string.Format(vmNameQueryTemplate, safeGuid);
            result.Data = Utilities.GetEntries(scope, queryString, 
                (obj => obj["ElementName"].ToString())).Cast<object>().ToArray();
        }

        /// <summary>
        /// Returns the same shared static list instance on every call.
        /// </summary>
        public override List<int> SupportedVersions
        {
            get
            {
                return versions;
            }
        }
    }
}
