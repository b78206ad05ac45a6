using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace wsVMMSCh
{
    /// <summary>
    /// The connections by host name and the worker thread that runs the queued queries against
    /// them, keeping each result under its query ID.
    /// </summary>
    internal sealed class WMIConnectionPool : IDisposable
    {
        private readonly ConcurrentDictionary<string, ConnectionRecord> connections =
            new ConcurrentDictionary<string, ConnectionRecord>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, IResult> results = new ConcurrentDictionary<string, IResult>();
        private readonly BlockingCollection<Query> queries = new BlockingCollection<Query>();

        public WMIConnectionPool()
        {
            new Thread(Work) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Seconds without a query after which a connection is disconnected and dropped; 0 (the
        /// default) keeps connections.
        /// </summary>
        public int InactivityTimeout { get; set; }

        public void AddConnection(IConnectionProperties properties)
        {
            connections[properties.MachineName] = new ConnectionRecord { Connection = new WMIConnection(properties) };
        }

        public WMIConnection GetConnection(string host)
        {
            ConnectionRecord record;
            return connections.TryGetValue(host, out record) ? record.Connection : null;
        }

        /// <summary>
        /// Queues the query and returns at once; its result is stored under queryID.
        /// </summary>
        public void Query(string host, string vmName, string query, string queryID, int timeout)
        {
            queries.Add(new Query { Host = host, VmName = vmName, QueryString = query, QueryID = queryID, Timeout = timeout });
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

        public object GetResult(string queryID)
        {
            IResult result;
            return results.TryGetValue(queryID, out result) ? result : null;
        }

        private void Work()
        {
            while (!queries.IsCompleted)
            {
                Query query;
                if (queries.TryTake(out query, 1000))
                    results[query.QueryID] = Run(query);
                DropInactive();
            }
        }

        private IResult Run(Query query)
        {
            ConnectionRecord record;
            if (!connections.TryGetValue(query.Host, out record))
                return new Result { Success = false, ErrorMessage = string.Format("No connection for {0} found", query.Host) };
            record.LastQueryTime = DateTime.Now;
            var task = Task.Run(() => record.Connection.Query(query.QueryString, query.VmName));
            try
            {
                if (task.Wait(TimeSpan.FromSeconds(query.Timeout)))
                    return task.Result;
            }
            catch (AggregateException e)
            {
                return new Result { Success = false, ErrorMessage = e.InnerExceptions[0].Message };
            }
            // The query goes on in the background; the next one connects again.
            record.Connection.Disconnect();
            return new Result { Success = false, ErrorMessage = "Query timeouted" };
        }

        private void DropInactive()
        {
            if (InactivityTimeout <= 0)
                return;
            var since = DateTime.Now.AddSeconds(-InactivityTimeout);
            foreach (var pair in connections)
            {
                ConnectionRecord record;
                if (pair.Value.LastQueryTime < since && connections.TryRemove(pair.Key, out record))
                    record.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Ends the worker thread once the queued queries are done; later queries are refused.
        /// </summary>
        public void Stop()
        {
            queries.CompleteAdding();
        }

        public void Dispose()
        {
            Stop();
            foreach (var record in connections.Values)
                record.Connection.Disconnect();
            connections.Clear();
        }
    }
}
