namespace WsAzureCh
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Keeps the connections by host name and runs posted queries in order on one background
    /// thread; results wait by query ID until they are cleared.
    /// </summary>
    internal class AzureWorker : IDisposable
    {
        /// <summary>
        /// Task for the worker thread; Timeout is in seconds.
        /// </summary>
        private class QueryTask
        {
            public string Host;
            public string VmName;
            public string QueryString;
            public string QueryID;
            public int Timeout;
        }

        private readonly ConcurrentDictionary<string, AzureConnection> connections =
            new ConcurrentDictionary<string, AzureConnection>(StringComparer.OrdinalIgnoreCase);

        private readonly ConcurrentDictionary<string, IResult> results = new ConcurrentDictionary<string, IResult>();

        private readonly BlockingCollection<QueryTask> queue = new BlockingCollection<QueryTask>();

        public AzureWorker()
        {
            new Thread(Work) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A connection added again under the same Name replaces the old one.
        /// </summary>
        public void AddConnection(ConnectionProperties properties)
        {
            connections[properties.Name] = new AzureConnection(properties);
        }

        public AzureConnection GetConnection(string host)
        {
            AzureConnection connection;
            return connections.TryGetValue(host, out connection) ? connection : null;
        }

        /// <summary>
        /// Returns at once; the result is stored under queryID when the query has run.
        /// </summary>
        public void Query(string host, string vmName, string query, string queryID, int timeout)
        {
            queue.Add(new QueryTask { Host = host, VmName = vmName, QueryString = query, QueryID = queryID, Timeout = timeout });
        }

        private void Work()
        {
            foreach (var query in queue.GetConsumingEnumerable())
            {
                results[query.QueryID] = Run(query);
            }
        }

        private IResult Run(QueryTask query)
        {
            var result = new Result { Success = false, Query = query.QueryString };
            var connection = GetConnection(query.Host);
            if (connection == null)
            {
                result.ErrorMessage = String.Format("No connection for {0} found", query.Host);
                return result;
            }

            try
            {
                var task = Task.Run(() => connection.Query(query.QueryString, query.VmName));
                if (task.Wait(TimeSpan.FromSeconds(query.Timeout)))
                {
                    return task.Result;
                }

                result.ErrorMessage = "Query timeouted";
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.GetBaseException().Message;
            }

            return result;
        }

        public int GetResultsCount()
        {
            return results.Count;
        }

        public void ClearResults()
        {
            results.Clear();
        }

        public bool IsQueryCompleted(string queryID)
        {
            return results.ContainsKey(queryID);
        }

        public IResult GetResult(string queryID)
        {
            IResult result;
            return results.TryGetValue(queryID, out result) ? result : null;
        }

        /// <summary>
        /// Ends the worker thread once the queued queries have run; no query can be posted afterwards.
        /// </summary>
        public void Dispose()
        {
            queue.CompleteAdding();
        }
    }
}
