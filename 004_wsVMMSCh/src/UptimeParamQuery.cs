/*
 * Reports how long a VM has been running, in whole seconds, from the OnTimeInMilliseconds property
 * of its computer-system entry found by GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh {
    internal class UptimeParamQuery : ParamQueryBase {
        /// <summary>
        /// Matches on Name, which holds the GUID resolved by the base class, not the display name.
        /// </summary>
        private static readonly string uptimeQueryTemplate =
            @"select OnTimeInMilliseconds from Msvm_ComputerSystem where Name='{0}'";

        private static string name = "VMUptime";
        private static readonly List<int> versions = new List<int>() { 1, 2 };

        public UptimeParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection) {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            var uptimeQueryStrng = string.Format(uptimeQueryTemplate, EscapeWqlString(vmGuid));
            // Integer division truncates, so 90,500 ms reports as 90. Convert.ToUInt32 throws for
            // results beyond the uint range, which Execute reports as failure.
            var uptimeData = Utilities.GetEntries(
                scope,
                uptimeQueryStrng,
                obj => Convert.ToUInt32(Convert.ToUInt64(obj["OnTimeInMilliseconds"]) / 1000)
            ).Cast<object>().ToArray();

            result.Data = uptimeData;
        }

        public override List<int> SupportedVersions {
            get { return versions; }
        }
    }
}
