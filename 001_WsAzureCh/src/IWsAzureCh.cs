/*
 * Dual COM interface for the Azure checker. Callers register connections, list the VMs of a host,
 * and post queries that each return an ID; that ID is then used to poll for completion and to
 * fetch the result.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("564F21AF-B29E-42EE-8346-9CCF933FB4B7"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWsAzureCh
    {
        void StopWork();
        /// <summary>
        /// The argument arrives as an IDispatch pointer.
        /// </summary>
        void AddHost([MarshalAs(UnmanagedType.IDispatch)]Object connectionProperties);

        /// <summary>
        /// Returned as a SAFEARRAY of IDispatch objects.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_DISPATCH)]
        Array EnumVMs(String host, int timeout);

        String PostQuery(String host, String containerName, String query, int timeout);

        int GetResultsCount();

        void ClearResults();

        Boolean IsQueryCompleted(String queryID);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        Object GetResult(String queryID);
    }
}
