/*
 * The COM entry point for the SQL Server checks. Every call forwards to one SmoWorker created
 * along with this object, so the worker thread starts as soon as a COM client creates an instance.
 * PostQuery returns a new ID at once. The caller then polls IsQueryCompleted, reads the result
 * with GetResult and later calls ClearResults.
 */
using System;
using System.Runtime.InteropServices;

namespace WsSMOCh
{
    [Guid("EED03259-512E-44D0-80B6-D40AAD6D6DBA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class WsSMOCh : IWsSMOCh, IDisposable
    {
        private readonly SmoWorker worker = new SmoWorker();

        public void Dispose()
        {
            worker.Stop();
        }

        public void AddHost(object connectionProperties)
        {
            // An object of any other type becomes null here, and AddConnection then fails when it
            // reads Instance.
            worker.AddConnection(connectionProperties as ConnectionProperties);
        }

        public string PostQuery(string instance, string dbName, string query, int timeout)
        {
            // A new GUID for each call keeps IDs distinct. "D" gives 32 hex digits with hyphens.
            var queryId = Guid.NewGuid().ToString("D");
            worker.Query(instance, dbName, query, queryId, timeout);
            return queryId;
        }

        public int GetResultsCount()
        {
            return worker.GetResultsCount();
        }

        public void ClearResults()
        {
            worker.ClearResults();
        }

        public bool IsQueryCompleted(string queryID)
        {
            return worker.IsQueryCompleted(queryID);
        }

        public object GetResult(string queryID)
        {
            // Returns null while the query is still pending, after ClearResults, or for an unknown
            // ID.
            return worker.GetResult(queryID);
        }

        public int InactivityTimeout
        {
            get { return worker.InactivityTimeout; }
            set { worker.InactivityTimeout = value; }
        }

        /// <summary>
        /// Same as Dispose, for COM callers without IDisposable.
        /// </summary>
        public void StopWork()
        {
            Dispose();
        }
    }
}
