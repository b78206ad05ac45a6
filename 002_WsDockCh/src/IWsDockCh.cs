/*
 * Dual COM interface for an asynchronous query workflow: register hosts with AddHost, list
 * containers, post a query to get an ID, poll IsQueryCompleted with that ID, then fetch the
 * outcome with GetResult.
 */
using System;
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("6B19952D-B85B-496F-8464-A1B919F9DEB5")]
    [ComVisible(true)]
    public interface IWsDockCh
    {
        void StopWork();

        void AddHost([MarshalAs(UnmanagedType.IDispatch)] object connectionProperties);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_DISPATCH)]
        Array EnumContainers(string host, int timeout);

        string PostQuery(string host, string containerName, string query, int timeout);

        int GetResultsCount();

        void ClearResults();

        bool IsQueryCompleted(string queryID);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetResult(string queryID);
    }
}
