/*
 * COM entry point that forwards every call to a single private AzureWorker, which keeps the
 * connections, runs the queries and stores their results. Callers register connections with
 * AddHost, list VMs per host, and post a query to get its ID. They then poll IsQueryCompleted and
 * fetch the outcome with GetResult. StopWork and Dispose both release the worker.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("3DD6B5FC-610E-4234-9034-E91821887AE5"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class WsAzureCh : IWsAzureCh, IDisposable
    {
        private readonly AzureWorker worker = new AzureWorker();

        public void StopWork()
        {
            this.Dispose();
        }

        public void AddHost(object connectionProperties)
        {
            // The as cast lets only a ConnectionProperties instance through; any other object
            // reaches AddConnection as null.
            ConnectionProperties properties = connectionProperties as ConnectionProperties;
            this.worker.AddConnection(properties);
        }

        public Array EnumVMs(string host, int timeout)
        {
            // A host with no registered connection throws, which COM callers see as a failed call.
            var con = this.worker.GetConnection(host);
            if (con == null)
            {
                throw new InvalidOperationException(String.Format("No connection for {0} found", host));
            }

            return con.EnumVMs(timeout);
        }

        public string PostQuery(string host, string vmName, string query, int timeout)
        {
            // A fresh GUID in hyphenated "D" form identifies each query for the later
            // IsQueryCompleted and GetResult calls.
            string queryID = Guid.NewGuid().ToString("D");
            // The query name is lowercased with the invariant culture before the worker sees it,
            // so "RAMUsage" arrives as "ramusage".
            this.worker.Query(host, vmName, query.ToLowerInvariant(), queryID, timeout);

            return queryID;
        }

        public int GetResultsCount()
        {
            return this.worker.GetResultsCount();
        }

        public void ClearResults()
        {
            worker.ClearResults();
        }

        public bool IsQueryCompleted(string queryID)
        {
            return this.worker.IsQueryCompleted(queryID);
        }

        public Object GetResult(string queryID)
        {
            return this.worker.GetResult(queryID);
        }

        public void Dispose()
        {
            this.worker.Dispose();
        }
    }
}
