/*
 * Computes CPU load figures for a VM relative to its configured processor limit, for a
 * per-processor query and a total query. GetUsages first reads the limit setting, then reads each
 * processor's load and divides it by that limit. CpuTotalParamQuery averages the resulting list
 * into one rounded value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh {
    internal abstract class CpuParamQueryBase : ParamQueryBase {
        private static readonly string cpuUsageQueryTemplate = 
            @"select DeviceID, LoadPercentage from Msvm_Processor Where SystemName='{0}'";

        private static readonly string cpuLimitQueryTemplate =
            @"select Limit from Msvm_ProcessorSettingData Where InstanceId LIKE 'Microsoft:{0}%'";

        public CpuParamQueryBase(WMIConnection wmiConnection)
            : base(wmiConnection)
            {}

        protected IEnumerable<int> GetUsages(string vmGuid, ManagementScope scope)
        {
            // getting cpu limit
            var cpuLimitQuery = string.Format(cpuLimitQueryTemplate, EscapeWqlString(vmGuid));
            var limitResult = Utilities.GetEntries(scope, cpuLimitQuery, obj => Convert.ToInt32(obj["Limit"]) / 100000.0);
            double limit = limitResult.FirstOrDefault();
            // A missing row or a zero limit makes FirstOrDefault yield 0, so it becomes 1.0 to
            // leave loads unscaled and avoid dividing by zero. Example: Limit 50000 gives 0.5, so
            // a 40% load reports as 80.
            limit = limit == 0 ? 1.0 : limit;

            // adjusting cpu load percent
            var cpuQuery = string.Format(cpuUsageQueryTemplate, EscapeWqlString(vmGuid));
            // The int cast truncates: with a limit of 0.7, a load of 33 gives 47.14, reported as
            // 47. Only the first limit row above is used.
            var result = Utilities.GetEntries(
                scope, cpuQuery,
                obj => new { DeviceID = obj["DeviceID"].ToString(), Load = (int)(Convert.ToInt32(obj["LoadPercentage"]) / limit) }
            );

            return result.OrderBy(usage => usage.DeviceID).Select(usage => usage.Load);
        }
    }

    internal class CpuTotalParamQuery : CpuParamQueryBase {
        private static readonly List<int> versions = new List<int>() { 1, 2 };
        private static readonly string name = "CPUTotal";

        public CpuTotalParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
            {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            // Math.Round rounds halves to even, so loads 40 and 45 average 42.5 and report 42.
            // With no processor rows Average throws, and Execute reports a failed result.
            int data = Convert.ToInt32(Math.Round(GetUsages(vmGuid, scope).Average()));
            result.Data = new object[] { data };
        }

        public override List<int> SupportedVersions {
            get { return versions; }
        }
    }
}
