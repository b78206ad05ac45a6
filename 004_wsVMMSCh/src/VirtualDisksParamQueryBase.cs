/*
 * Collects virtual disk data for one VM by walking WMI associations: from the VM's
 * Msvm_ComputerSystem object to its single settings object, then to each storage allocation
 * setting. Each storage setting is handed to a subclass's FillResults, which appends entries to a
 * shared list that becomes the result's Data array. Subclasses only decide how a storage setting
 * turns into disk entries, while the lookup, the checks and the disposal stay here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh
{
    //--------------------------------------------------------------
    /// <summary>
    /// Base implementation of parameter queries for VM virtual disks.
    /// </summary>
    //--------------------------------------------------------------
    internal abstract class VirtualDisksParamQueryBase : ParamQueryBase
    {
        /// <summary>
        /// WQL for one Msvm_LogicalDisk by DeviceID, exposed to subclasses; the value placed in the
        /// quotes is not escaped here.
        /// </summary>
        protected static readonly string virtualDiskQueryTemplate =
@"select
   DeviceID,
   BlockSize,
   NumberOfBlocks
from
    Msvm_LogicalDisk
where
    DeviceID ='{0}'";


        /// <summary>
        /// Every subclass reports under this same name unless it overrides Name.
        /// </summary>
        private static readonly string name = "VirtualDisks";

        private static readonly string vmQueryTemplate =
            "Select * from Msvm_ComputerSystem where Name='{0}'";

        public override string Name
        {
            get
            {
                return name;
            }
        }

        protected override void PerformQuery(string vmGuid, Result result, ManagementScope scope)
        {
            var resultData = new List<ILogicalDiskData>();
            var safeGuid = (vmGuid ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            var fullVmQueryString = string.Format(vmQueryTemplate, safeGuid);
            using (var vmSearcher = new ManagementObjectSearcher(scope, new ObjectQuery(fullVmQueryString)))
            using (var vmResult = vmSearcher.Get())
            {
                // A VM identifier must match at most one VM; more than one marks the result failed
                // and leaves Data unset.
                if (vmResult.Count > 1)
                {
                    result.Success = false;
                    result.ErrorMessage = "Query for VMs returned more than one entry for given GUID";
                    return;
                }

                // No matching VM is not treated as an error: Success is left as it is and Data is
                // not assigned.
                if (vmResult.Count == 0)
                {
                    return;
                }

                using (var vm = vmResult.Cast<ManagementObject>().First())
                {
                    // Follows the Msvm_SettingsDefineState association to the VM's settings
                    // objects, fetching full instances rather than class definitions.
                    using (var vmSettingsResult = vm.GetRelated(
                        "Msvm_VirtualSystemSettingData",
                        "Msvm_SettingsDefineState",
                        null,
                        null,
                        null,
                        null,
                        false,
                        null))
                    {
                        // Zero settings objects and several settings objects both fail, because
                        // disks are read from exactly one.
                        if (vmSettingsResult.Count != 1)
                        {
                            result.Success = false;
                            result.ErrorMessage = "VM settings data was not found, or found more than 1.";
                            return;
                        }

                        using (var vmSettings = vmSettingsResult.Cast<ManagementObject>().First())
                        {
                            using (var storageSettingsDataResult = vmSettings.GetRelated(
                                "Msvm_StorageAllocationSettingData",
                                "Msvm_VirtualSystemSettingDataComponent",
                                null,
                                null,
                                null,
                                null,
                                false,
                                null))
                            {
                                // Each storage setting is disposed right after FillResults
                                // returns, so subclasses must not keep a reference to it.
                                foreach (var storageSettingsManagement in storageSettingsDataResult)
                                {
                                    using (var storageSettings = (ManagementObject)storageSettingsManagement)
                                    {
                                        FillResults(vmGuid, scope, storageSettings, resultData);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when every lookup succeeded; an empty list gives an empty array, not
            // null.
            result.Data = resultData.Cast<object>().ToArray();
        }

        /// <summary>
        /// Called once for each storage allocation setting, with the shared list that entries are
        /// appended to.
        /// </summary>
        protected abstract void FillResults(
            string vmGuid,
            ManagementScope scope,
            ManagementObject storageSettings,
            List<ILogicalDiskData> resultData);

        public VirtualDisksParamQueryBase(WMIConnection wmiConnection) : base(wmiConnection)
        {
        }
    }
}
