using System;
using System.Runtime.InteropServices;
using System.Management;


namespace wsVMMSCh {
    /// <summary>
    /// A class holding the properties of a query result object
    /// </summary>
    [Guid("A9F947D1-FCDB-4F18-A8F8-7F70BB1B5E0D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Result : IResult {
        /// <summary>
        /// Set by ParamQueryBase.Execute: true unless the query threw.
        /// </summary>
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Holds the values of the query; the element type depends on the query.
        /// </summary>
        public Array Data { get; set; }

        /// <summary>
        /// The lower-cased query name.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Elapsed milliseconds of the whole Execute call, including VM lookup.
        /// </summary>
        public long ActualTimeTaken { get; set; }
    }

    /// <summary>
    /// A class holding the properties of a snapshot data object
    /// </summary>
    [Guid("FFBAED84-4225-4244-B25A-2F5F6D877DF1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class SnapshotData : ISnapshotData {
        public string Name { get; set; }

        public DateTime DateTaken { get; set; }
    }

    /// <summary>
    /// A class holding the properties of a logical disk data object
    /// </summary>
    [Guid("EEC65598-687F-4B12-9C8A-5B2E14957728")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class LogicalDiskData : ILogicalDiskData {
        public string FileName { get; set; }

        public uint Capacity { get; set; }
    }
}
