/*
 * COM-visible dual interfaces through which data reaches automation clients: connection settings
 * come in, and results, snapshots, disks and VM entries go out. The output interfaces declare only
 * getters, so COM callers can read them but never set them.
 */
using System;
using System.Runtime.InteropServices;

namespace wsVMMSCh
{
    [ComVisible(true)]
    [Guid("5C3542A0-AA05-499A-807B-E01FA6AB1A9B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IConnectionProperties
    {
        string MachineName { get; set; }
        string Username { get; set; }
        string Password { get; set; }
    }

    [ComVisible(true)]
    [Guid("3C696984-5AA4-4459-8D58-F3A41FC6DA45")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IResult
    {
        bool Success { get; }
        string ErrorMessage { get; }
        /// <summary>
        /// With no subtype given, the SAFEARRAY element type follows the runtime element type of
        /// whatever array a query stores, so strings, numbers and objects all pass.
        /// </summary>
        Array Data { [return: MarshalAs(UnmanagedType.SafeArray)]get; }
        string Query { get; }
        long ActualTimeTaken { get; }
    }

    [ComVisible(true)]
    [Guid("6E81A440-E8D5-4C3B-884E-9FEB1444DB84")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISnapshotData
    {
        string Name { get; }
        DateTime DateTaken { get; }
    }

    [ComVisible(true)]
    [Guid("961FD6EB-C94E-4725-A22C-0B4D300E59F2")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILogicalDiskData
    {
        string FileName { get; }
        uint Capacity { get; }
    }

    /// <summary>
    /// A VM as EnumVMs lists it: Name is its ElementName, Guid its Name key, State its
    /// EnabledState and StateString that state's VMStatus name.
    /// </summary>
    [ComVisible(true)]
    [Guid("E394941F-CFB4-4FD7-B99C-EAEB2D293B93")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVMEntry
    {
        string Name { get; }
        string Guid { get; }
        int State { get; }
        string StateString { get; }
    }
}
