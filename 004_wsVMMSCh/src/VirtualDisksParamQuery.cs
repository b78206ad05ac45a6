/*
 * Describes a VM's virtual hard disks as LogicalDiskData entries, each holding a file path and a
 * capacity in megabytes. Each FillResults call examines one storage settings object. If that
 * object is a hard disk image, it looks up the matching disk by a rewritten InstanceID, computes
 * capacity from block count and block size, and appends one entry to resultData, with capacity 0
 * when no disk is found. The version 1 and version 2 classes differ in how they recognise a disk
 * image and in where they read the file path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace wsVMMSCh {
    internal class VirtualDisksV1ParamQuery : VirtualDisksParamQueryBase {
        private static readonly string vhdResourceSubType = "Microsoft Virtual Hard Disk";
        private static readonly List<int> versions = new List<int>() { 1 };

        public VirtualDisksV1ParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection) 
            {}

        public override List<int> SupportedVersions {
            get { return versions; }
        }

        protected override void FillResults(string vmGuid, ManagementScope scope, ManagementObject storageSettings, List<ILogicalDiskData> resultData) {
            string storageSubType = storageSettings["ResourceSubType"] as string;
            if (storageSubType != null && string.Equals(vhdResourceSubType, storageSubType, StringComparison.Ordinal)) {
                // The VM GUID followed by a backslash is removed from the InstanceID, and each
                // remaining backslash is doubled, because the value is placed inside a WQL string
                // literal.
                var instanceId = storageSettings["InstanceID"].ToString().Replace(string.Format(@"{0}\", vmGuid), "").Replace(@"\", @"\\");
                var queryString = new ObjectQuery(string.Format(VirtualDisksParamQueryBase.virtualDiskQueryTemplate, instanceId));
                using (var searcher = new ManagementObjectSearcher(scope, queryString))
                using (ManagementObjectCollection moCollection = searcher.Get()) {
                    // Only the first matching disk is used; any further rows are ignored.
                    var disk = moCollection.Cast<ManagementObject>().FirstOrDefault();
                    if (disk != null) {
                        using (disk) {
                            ulong blockCount = Convert.ToUInt64(disk["NumberOfBlocks"]);
                            var blockSizeBytes = Convert.ToUInt64(disk["BlockSize"]);
                            // Example: 2,097,152 blocks of 512 bytes is 1,073,741,824 bytes, which
                            // two divisions by 1024 turn into 1024. The integer divisions
                            // truncate, and values above the uint range make Convert.ToUInt32
                            // throw.
                            var blockSizeMegabytes = Convert.ToUInt32((blockCount * blockSizeBytes) / 1024 / 1024);

                            var filenames = (storageSettings["Connection"] as string[]);
                            // Version 1 takes the path from the first element of the Connection
                            // array; a null array yields an empty file name.
                            var filename = (filenames == null) ? "" : filenames[0];

                            resultData.Add(new LogicalDiskData() {
                                Capacity = blockSizeMegabytes,
                                FileName = filename
                            });
                        }
                    } else {
                        // When no disk matches, the entry is still added with capacity 0, so each
                        // disk image setting yields exactly one entry.
                        var filenames = (storageSettings["Connection"] as string[]);
                        var filename = (filenames == null) ? "" : filenames[0];

                        resultData.Add(new LogicalDiskData() {
                            Capacity = 0,
                            FileName = filename
                        });
                    }
                }
            }
        }
    }

    internal class VirtualDisksV2ParamQuery : VirtualDisksParamQueryBase {
        private static ushort SASDResourceTypeLogicalDisk = 31;
        private static readonly List<int> versions = new List<int>() { 2 };

        public VirtualDisksV2ParamQuery(WMIConnection wmiConnection)
            : base(wmiConnection) 
            {}

        public override List<int> SupportedVersions {
            get { return versions; }
        }

        protected override void FillResults(string vmGuid, ManagementScope scope, ManagementObject storageSettings, List<ILogicalDiskData> resultData) {
            // The unboxing cast requires ResourceType to be boxed as exactly ushort, or it throws
            // InvalidCastException. Both the type and the Hard Disk Image caption must match
            // before any disk lookup.
            if ((ushort)storageSettings["ResourceType"] == SASDResourceTypeLogicalDisk &&
                string.Equals(storageSettings["Caption"].ToString(), "Hard Disk Image", StringComparison.Ordinal)) {
                var instanceId = storageSettings["InstanceID"].ToString().Replace(string.Format(@"{0}\", vmGuid), "").Replace(@"\", @"\\");
                var queryString = new ObjectQuery(string.Format(VirtualDisksParamQueryBase.virtualDiskQueryTemplate, instanceId));
                using (var searcher = new ManagementObjectSearcher(scope, queryString))
                using (ManagementObjectCollection moCollection = searcher.Get()) {
                    var disk = moCollection.Cast<ManagementObject>().FirstOrDefault();
                    if (disk != null) {
                        using (disk) {
                            ulong blockCount = Convert.ToUInt64(disk["NumberOfBlocks"]);
                            var blockSizeBytes = Convert.ToUInt64(disk["BlockSize"]);
                            var blockSizeMegabytes = Convert.ToUInt32((blockCount * blockSizeBytes) / 1024 / 1024);

                            // Version 2 reads the path from HostResource rather than Connection,
                            // again taking the first element.
                            var filenames = (storageSettings["HostResource"] as string[]);
                            var filename = (filenames == null) ? "" : filenames[0];

                            resultData.Add(new LogicalDiskData() {
                                Capacity = blockSizeMegabytes,
                                FileName = filename
                            });
                        }
                    } else {
                        var filenames = (storageSettings["HostResource"] as string[]);
                        var filename = (filenames == null) ? "" : filenames[0];

                        resultData.Add(new LogicalDiskData() {
                            Capacity = 0,
                            FileName = filename
                        });
                    }
                }
            }
        }
    }
}
