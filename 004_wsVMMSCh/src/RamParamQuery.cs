/*
 * Reads a VM's memory settings and memory blocks over WMI for six queries that share one base
 * class. Most subclasses pass a projection to GetRamValue, which runs the settings query and puts
 * each returned row's chosen property into the result. The usage query reads Msvm_Memory instead,
 * and the percentage query combines both. All of them report support for versions 1 and 2 through
 * the shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh {
    internal abstract class RamParamQueryBase : ParamQueryBase {
        /// <summary>
        /// The LIKE pattern matches each InstanceID that starts with Microsoft: followed by the
        /// GUID, so one VM may yield several rows, and each of them reaches the result.
        /// </summary>
        protected static readonly string ramQueryTemplate =
        @"select 
    DynamicMemoryEnabled,
    VirtualQuantity,
    Reservation,
    Limit
from 
    Msvm_MemorySettingData 
where
    InstanceID LIKE 'Microsoft:{0}%'";

        protected static readonly string ramUsageQueryTemplate =
            @"select NumberOfBlocks from Msvm_Memory Where SystemName='{0}'";

        /// <summary>
        /// Shared by all RAM subclasses through the SupportedVersions override below.
        /// </summary>
        private static readonly List<int> versions = new List<int>() { 1, 2 };

        public RamParamQueryBase(WMIConnection wmiConnection)
            : base(wmiConnection) { }

        /// <summary>
        /// The builder is applied to each row while the row is still open. Its T is boxed into
        /// object, so value types such as uint and bool fit the shared Array data.
        /// </summary>
        protected void GetRamValue<T>(string vmGuid, Result result, ManagementScope scope, Func<ManagementObject, T> builder) {
            var ramQuery = string.Format(ramQueryTemplate, EscapeWqlString(vmGuid));
            var data = Utilities.GetEntries(scope, ramQuery, builder);
            result.Data = data.Cast<object>().ToArray();
        }

        public override List<int> SupportedVersions {
            get { return versions; }
        }
    }

    internal class RamStartupParamQuery : RamParamQueryBase {
        private static readonly string name = "RAMStartup";

        public RamStartupParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
            {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            // Convert.ToUInt32 throws OverflowException for values above the uint range, and
            // Execute then reports failure.
            Func<ManagementObject, uint> builder = obj => Convert.ToUInt32(obj["VirtualQuantity"]);
            this.GetRamValue(vmGuid, result, scope, builder);
        }
    }

    internal class RamMaxParamQuery : RamParamQueryBase {
        private static readonly string name = "RAMMax";

        public RamMaxParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
            {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            Func<ManagementObject, uint> builder = obj => Convert.ToUInt32(obj["Limit"]);
            this.GetRamValue(vmGuid, result, scope, builder);
        }
    }

    internal class RamMinParamQuery : RamParamQueryBase {
        private static readonly string name = "RAMMin";

        public RamMinParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
        {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            // from now and on we are going to query for reservations for all vms
            Func<ManagementObject, uint> builder = obj => Convert.ToUInt32(obj["Reservation"]);
            this.GetRamValue(vmGuid, result, scope, builder);
        }
    }

    internal class RamUsageParamQuery : RamParamQueryBase {
        private static readonly string name = "RAMUsage";

        public RamUsageParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
        {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            var ramUsageQuery = string.Format(RamParamQueryBase.ramUsageQueryTemplate, EscapeWqlString(vmGuid));
            // Reads Msvm_Memory rather than the settings, giving one NumberOfBlocks entry per row
            // that matches the VM's system name.
            var usage = Utilities.GetEntries(scope, ramUsageQuery, obj => Convert.ToUInt32(obj["NumberOfBlocks"]));
            result.Data = usage.Cast<object>().ToArray();
        }
    }

    internal class RamTypeParamQuery : RamParamQueryBase {
        private static readonly string name = "RAMType";

        public RamTypeParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
        {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            // Reports true or false for each settings row, telling dynamic memory from static
            // memory.
            Func<ManagementObject, bool> builder = obj => Convert.ToBoolean(obj["DynamicMemoryEnabled"]);
            this.GetRamValue(vmGuid, result, scope, builder);
        }
    }

    internal class RamPercentageParamQuery : RamParamQueryBase {
        private static readonly string name = "RAMPercentage";

        public RamPercentageParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
        {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            // getting props that are necessary to calculate percentages
            var ramQuery = string.Format(RamParamQueryBase.ramQueryTemplate, EscapeWqlString(vmGuid));
            // Only the first settings row decides the outcome, and its Limit serves as the
            // denominator below.
            var memSettings = Utilities.GetEntries(
                scope,
                ramQuery,
                obj => new { Max = Convert.ToUInt32(obj["Limit"]), IsDynamic = Convert.ToBoolean(obj["DynamicMemoryEnabled"]) }
            ).FirstOrDefault();

            // Both a missing settings row and static memory report a fixed 100, and the usage
            // query is skipped.
            if (memSettings == null || !memSettings.IsDynamic) {
                result.Data = new object[] { 100 };
                return;
            }

            // for dynamic ram ratio calculated as Usage / Max
            var ramUsageQuery = string.Format(RamParamQueryBase.ramUsageQueryTemplate, EscapeWqlString(vmGuid));
            // Convert.ToInt32 rounds halves to even rather than truncating. Example: 1536 blocks
            // against a Limit of 4096 gives 37.5, reported as 38; 1000 against 4000 gives exactly
            // 25.
            result.Data = Utilities.GetEntries(scope, ramUsageQuery,
                obj => Convert.ToInt32(Convert.ToDouble(obj["NumberOfBlocks"]) / memSettings.Max * 100)
            ).Cast<object>().ToArray();
        }
    }
}
