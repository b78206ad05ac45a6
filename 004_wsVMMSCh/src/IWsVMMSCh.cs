/*
 * COM-callable dual interface of the checker: hosts are added with AddHost, listed with EnumVMs,
 * and queried asynchronously, each query's result then polled with IsQueryCompleted and read with
 * GetResult by its ID.
 */
using System;
using System.Runtime.InteropServices;

namespace wsVMMSCh
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("1CD2F6B4-0C66-4867-8305-A802479D5F36")]
    public interface IWsVMMSCh
    {
        void AddHost([MarshalAs(UnmanagedType.IDispatch)]object connectionProperties);

        /// <summary>
        /// Each element of the returned array reaches COM clients as an IDispatch object.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_DISPATCH)]
        Array EnumVMs(string host, int timeout);

        string PostQuery(string host, string vmName, string query, int timeout);
        int GetResultsCount();
        void ClearResults();
        bool IsQueryCompleted(string queryID);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetResult(string queryID);

        void StopWork();

        int InactivityTimeout { get; set; }
    }
}
