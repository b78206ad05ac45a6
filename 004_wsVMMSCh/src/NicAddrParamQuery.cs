/*
 * Lists the MAC addresses of all of a VM's network adapters, both synthetic and emulated, as one
 * array. Two WQL queries run against the same scope with the escaped VM GUID. Their rows are
 * merged, sorted by device ID and reduced to the address strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh {
    internal class NicAddrParamQuery : ParamQueryBase {
        // query that retrieves mac-addresses of each VM synthetic network adapters
        private static readonly string synthEthPortQueryTemplate =
            @"select
    DeviceID,
    PermanentAddress
from
   Msvm_SyntheticEthernetPort
where
    SystemName='{0}'";

        // query that retrieves mac-addresses of emulated network adapters
        private static readonly string emuEthPortQueryTemplate =
            @"select
    DeviceID,
    PermanentAddress
from
   Msvm_EmulatedEthernetPort
where
    SystemName='{0}'";

        private static readonly List<int> versions = new List<int>() { 1, 2 };
        private static readonly string name = "NICAddresses";

        public NicAddrParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection) {}

        public override string Name {
            get { return name; }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope) {
            // getting network adapters
            var synthEthPortQuery = string.Format(synthEthPortQueryTemplate, EscapeWqlString(vmGuid));
            // Each property is read with ToString, so a row lacking DeviceID or PermanentAddress
            // throws, and Execute turns that into a failed result.
            var synthEthPortResult = Utilities.GetEntries(
                scope, synthEthPortQuery,
                obj => new { ID = obj["DeviceID"].ToString(), Address = obj["PermanentAddress"].ToString() }
            );
            
            var emuEthPortQuery = string.Format(emuEthPortQueryTemplate, EscapeWqlString(vmGuid));
            var emuEthPortResult = Utilities.GetEntries(
                scope, emuEthPortQuery,
                obj => new { ID = obj["DeviceID"].ToString(), Address = obj["PermanentAddress"].ToString() }
            );

            // Sorting the merged list by DeviceID, rather than keeping synthetic adapters first,
            // puts both adapter kinds into one ordering. Only addresses are returned, so callers
            // see each adapter's position but not its kind.
            result.Data = synthEthPortResult.Concat(emuEthPortResult)
                .OrderBy(d => d.ID)
                .Select(d => d.Address)
                .Cast<object>()
                .ToArray();
        }

        public override List<int> SupportedVersions {
            get { return versions; }
        }
    }
}
