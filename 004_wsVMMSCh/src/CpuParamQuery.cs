/*
 * Reports the load of each of a VM's processors, as computed by the shared base with the limit
 * applied and ordered by device ID, and places those loads into the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh {
    internal class CpuParamQuery : CpuParamQueryBase {
        private static readonly List<int> versions = new List<int>() { 1, 2 };
        private static readonly string name = "CPU";

        public CpuParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
        {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            // adjusting cpu load percent
            var percentages = GetUsages(vmGuid, scope);
            // Boxing each int into object lets the loads fit the result's plain Array data.
            result.Data = percentages.Cast<object>().ToArray();
        }

        public override List<int> SupportedVersions {
            get { return versions; }
        }
    }
}
