using System.Runtime.InteropServices;

namespace WsSMOCh
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("4BB9F219-EE04-42C8-9F6A-4926BC4331EA")]
    [ComVisible(true)]
    public interface IWsSMOCh
    {
        void StopWork();

        void AddHost([MarshalAs(UnmanagedType.IDispatch)] object connectionProperties);

        /// <summary>
        /// Returns immediately with a query id; the work runs in the background.
        /// </summary>
        string PostQuery(string instance, string dbName, string query, int timeout);

        int GetResultsCount();

        void ClearResults();

        bool IsQueryCompleted(string queryID);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetResult(string queryID);

        /// <summary>
        /// Seconds without a query after which a connection is disconnected and dropped; 0 keeps it.
        /// </summary>
        int InactivityTimeout { get; set; }
    }
}
