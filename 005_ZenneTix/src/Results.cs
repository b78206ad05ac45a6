/*
 * Concrete COM-visible classes that carry query output back to automation clients; ClassInterface
 * None exposes them only through the interfaces they implement, and public setters let the queries
 * fill them after construction. A Result's Data holds whatever array a query builds, such as one
 * int from a performance counter or one string from a VM property.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenneTix
{
    /// <summary>
    /// A query's outcome; ParamQueryBase sets Query, Success and ActualTimeTaken.
    /// </summary>
    [Guid("205EF238-B065-483C-9154-9406D4F41E20"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class Result : IResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string Query { get; set; }
        /// <summary>
        /// Utility's fill helpers leave Data untouched when they fail the result, and set an empty
        /// int array for an unknown performance target without failing it.
        /// </summary>
        public Array Data { get; set; }
        public long ActualTimeTaken { get; set; }
    }

    [Guid("E77936EE-B4A5-4435-B34E-2F15CEBEC2B5"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class VMEntry : IVMEntry
    {
        public string Name { get; set; }
        public int State { get; set; }
        public string StateString { get; set; }
        public string PrimaryIP { get; set; }
        public Array IPAddresses { get; set; }
    }

    [Guid("8D541BC3-7A1B-4BE3-A51C-FD544725362F"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class SnapshotData : ISnapshotData
    {
        public string Name { get; set; }
        public DateTime DateTaken { get; set; }
    }

    /// <summary>
    /// A virtual disk: its descriptor file and its capacity in MB.
    /// </summary>
    [Guid("C9A66658-E334-4BFD-AEF1-C5E6E97EDB72"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class LogicalDiskData : ILogicalDiskData
    {
        public string FileName { get; set; }
        /// <summary>
        /// Being UInt32 megabytes, the capacity tops out at 4,294,967,295 MB, about 4 PB.
        /// </summary>
        public UInt32 Capacity { get; set; }
    }

    /// <summary>
    /// A host's datastore; Capacity and Free in MB.
    /// </summary>
    [Guid("78922CC2-45A9-4AEB-B737-E5EE86D38360"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class DataStoreData : IDatastoreData
    {
        public string Name { get; set; }
        /// <summary>
        /// Also in MB, like Free, so the two compare directly.
        /// </summary>
        public UInt32 Capacity { get; set; }
        public UInt32 Free { get; set; }
        public UInt32 FreePercentage { get; set; }
    }
}
