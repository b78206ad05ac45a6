/*
 * Lists a VM's checkpoints, oldest first, each as a SnapshotData holding a name and a creation
 * time. Two classes do this, and they differ only in how settings rows are tied to the VM: version
 * 1 matches SystemName and version 2 matches VirtualSystemIdentifier. Both report the same query
 * name, Snapshots, so SupportedVersions is the only member that tells them apart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh {
    internal class SnapshotsV1ParamQuery : ParamQueryBase {
        /// <summary>
        /// Only settings rows whose Description begins with Checkpoint are returned, and the VM is
        /// matched through SystemName.
        /// </summary>
        private static readonly string snapshotsQueryTemplate =
        @"select 
    ElementName,
    CreationTime
from 
    Msvm_VirtualSystemSettingData
Where 
    Description LIKE 'Checkpoint%' AND
    SystemName ='{0}'";

        private static readonly string name = "Snapshots";
        private static readonly List<int> versions = new List<int>() { 1 };

        public SnapshotsV1ParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection)
        {}

        public override string Name {
            get { return name; }
        }
        
        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            var snapshotsQueryString = string.Format(snapshotsQueryTemplate, EscapeWqlString(vmGuid));
            // CreationTime arrives as a WMI DMTF datetime string, which
            // ManagementDateTimeConverter turns into a DateTime; a malformed value throws and
            // Execute reports failure. OrderBy is stable, so checkpoints with equal times keep the
            // order WMI returned them in.
            var snapsData = Utilities.GetEntries(
                scope,
                snapshotsQueryString,
                obj => new SnapshotData() {
                    DateTaken = ManagementDateTimeConverter.ToDateTime(obj["CreationTime"].ToString()),
                    Name = obj["ElementName"].ToString()
                }
            )
            .OrderBy(s => s.DateTaken)
            .Cast<object>()
            .ToArray();

            result.Data = snapsData;
        }

        public override List<int> SupportedVersions {
            get { return versions; }
        }
    }

    internal class SnapshotsV2ParamQuery : ParamQueryBase {
        /// <summary>
        /// This matches the version 1 template except that rows are matched on
        /// VirtualSystemIdentifier instead of SystemName.
        /// </summary>
        private static readonly string snapshotsQueryTemplate =
        @"select 
    ElementName,
    CreationTime
from 
    Msvm_VirtualSystemSettingData
Where 
    Description LIKE 'Checkpoint%' AND
    VirtualSystemIdentifier='{0}'";

        private static readonly string name = "Snapshots";
        /// <summary>
        /// Only version 2 is listed, so this class and the version 1 class cover separate versions.
        /// </summary>
        private static readonly List<int> versions = new List<int>() { 2 };

        public SnapshotsV2ParamQuery(WMIConnection wmiConnection)
            : base (wmiConnection)
        {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            var snapshotsQueryString = string.Format(snapshotsQueryTemplate, EscapeWqlString(vmGuid));
            var snapsData = Utilities.GetEntries(
                scope,
                snapshotsQueryString,
                obj => new SnapshotData() {
                    DateTaken = ManagementDateTimeConverter.ToDateTime(obj["CreationTime"].ToString()),
                    Name = obj["ElementName"].ToString()
                }
            )
            .OrderBy(s => s.DateTaken)
            .Cast<object>()
            .ToArray();

            result.Data = snapsData;
        }

        public override List<int> SupportedVersions {
            get { return versions; }
        }
    }
}
