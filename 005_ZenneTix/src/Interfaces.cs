/*
 * Declares the dual COM interfaces through which the library exchanges data with COM clients: VM
 * entries, connection settings, query results, and snapshot, disk and datastore records.
 * Array-valued properties are marshalled as SAFEARRAYs so that script clients can enumerate them.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenneTix
{
    #region Interfaces

    [ComVisible(true)]
    [Guid("FBCBDC6E-1541-4517-A924-742A26EFCF30")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVMEntry
    {
        string Name { get; }
        /// <summary>
        /// Enumeration fills this with the runtime power state enum cast to int, and fills
        /// StateString with that enum's name.
        /// </summary>
        int State { get; }
        string StateString { get; }
        /// <summary>
        /// When guest tools are not running, enumeration puts placeholder text here instead of an
        /// address.
        /// </summary>
        string PrimaryIP { get; }
        /// <summary>
        /// Holds the addresses of every guest NIC as object elements, or a single placeholder
        /// string when tools are not running.
        /// </summary>
        Array IPAddresses { [return: MarshalAs(UnmanagedType.SafeArray)]get; }
    }

    [ComVisible(true)]
    [Guid("A669A06A-D17C-40A2-A04B-B1EF74C10DC9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IConnectionProperties
    {
        string MachineName { get; set; }
        string Username { get; set; }
        string Password { get; set; }
    }

    [ComVisible(true)]
    [Guid("6E142D9C-7EEC-478F-AFBB-8B6F507D624A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IResult
    {
        bool Success { get; }
        string ErrorMessage { get; }
        string Query { get; }
        Array Data { [return: MarshalAs(UnmanagedType.SafeArray)]get; }
        long ActualTimeTaken { get; }
    }

    [ComVisible(true)]
    [Guid("1A1B2699-F436-49AA-AC91-03364FC69DA9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISnapshotData
    {
        string Name { get; }
        DateTime DateTaken { get; }
    }

    [ComVisible(true)]
    [Guid("B2AE428D-3AF8-4689-9CB2-3C7A1635FBE2")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILogicalDiskData
    {
        string FileName { get; }
        UInt32 Capacity { get; }
    }

    [ComVisible(true)]
    [Guid("5FE8C289-478F-41D1-A03B-226C951AC87E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDatastoreData
    {
        string Name { get; }
        UInt32 Capacity { get; }
        UInt32 Free { get; }
        UInt32 FreePercentage { get; }
    }
    #endregion
}
