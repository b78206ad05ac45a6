/*
 * Runs SQL Server queries off the COM caller's thread. Query enqueues, and one background loop
 * takes a query at a time, runs it under a timeout and stores the result under its query ID for
 * polling. The same loop wakes at least once a second to disconnect and remove records whose last
 * query is older than InactivityTimeout seconds. A removed instance must be added again with
 * AddConnection before it can answer queries.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace WsSMOCh
{
    /// <summary>
    /// Keeps a ConnectionRecord per instance and runs posted queries in order on one background
    /// thread, storing each result under its query ID; drops connections idle past
    /// InactivityTimeout.
    /// </summary>
    class SmoWorker
    {
        /// <summary>
        /// Keyed by instance name, ignoring case. Each record pairs a connection with the time of
        /// its last query.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConnectionRecord> connections =
            new ConcurrentDictionary<string, ConnectionRecord>(StringComparer.OrdinalIgnoreCase);

        private readonly ConcurrentDictionary<string, IResult> results = new ConcurrentDictionary<string, IResult>();

        private readonly BlockingCollection<Query> queries = new BlockingCollection<Query>();

        public SmoWorker()
        {
            new Thread(Work) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Seconds; 0 or less keeps connections however long they are idle.
        /// </summary>
        public int InactivityTimeout { get; set; }

        public void AddConnection(ConnectionProperties properties)
        {
            // Adding the same Instance again replaces the record, so it starts with no last-query
            // time.
            connections[properties.Instance] = new ConnectionRecord { Connection = new SmoConnection(properties) };
        }

        public void Query(string instance, string dbName, string query, string queryID, int timeout)
        {
            queries.Add(new Query { Instance = instance, DbName = dbName, QueryString = query, QueryID = queryID, Timeout = timeout });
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
            results.TryGetValue(queryID, out result);
            return result;
        }

        public void Stop()
        {
            queries.CompleteAdding();
        }

        private void Work()
        {
            // IsCompleted turns true only after Stop has been called and the queue is empty, so
            // queued queries still run.
            while (!queries.IsCompleted)
            {
                // Wakes at least once a second to drop idle connections.
                Query query;
                // Waits up to 1000 ms and returns false when nothing arrives, or at once when
                // adding is complete and the queue is empty.
                if (queries.TryTake(out query, 1000))
                    results[query.QueryID] = Run(query);
                // This also runs after every query, so a long query delays the idle check until it
                // returns.
                DropIdleConnections();
            }
        }

        private IResult Run(Query query)
        {
            ConnectionRecord record;
            if (!connections.TryGetValue(query.Instance, out record))
                return Failed(query, $"No connection for {query.Instance} found");
            IParamQuery paramQuery;
            // Name lookup here ignores case, unlike the Azure and Docker workers.
            if (!record.Connection.Queries.TryGetValue(query.QueryString, out paramQuery))
                return Failed(query, "Unknown query");
            // The time is stamped before the run, so a query that fails or times out still counts
            // as activity. Lookups that fail above do not.
            record.LastQueryTime = DateTime.UtcNow;
            // The same value sets the statement timeout inside Execute and bounds the wait below.
            // For example, 30 means the server statement is limited to 30 s and the worker gives
            // up after 30 s.
            var task = Task.Run(() => paramQuery.Execute(query.DbName, query.Timeout));
            try
            {
                if (task.Wait(TimeSpan.FromSeconds(query.Timeout)))
                    return task.Result;
            }
            catch (Exception e)
            {
                // A faulted task makes Wait throw an AggregateException. Its innermost message is
                // reported.
                return Failed(query, e.GetBaseException().Message);
            }
            // The abandoned task keeps running and may still use the connection while the next
            // query starts.
            return Failed(query, "Query timeouted");
        }

        private void DropIdleConnections()
        {
            if (InactivityTimeout <= 0)
                return;
            // For example, with InactivityTimeout 300 the cutoff is now minus 300 seconds. A
            // record last queried 301 seconds ago is dropped, and one queried 299 seconds ago
            // stays.
            var idleSince = DateTime.UtcNow.AddSeconds(-InactivityTimeout);
            // A connection never queried has no LastQueryTime and stays.
            foreach (var pair in connections)
            {
                ConnectionRecord record;
                // Removing entries while enumerating a ConcurrentDictionary does not throw.
                // TryRemove hands back the removed record, whose connection is then closed.
                if (pair.Value.LastQueryTime < idleSince && connections.TryRemove(pair.Key, out record))
                    record.Connection.Disconnect();
            }
        }

        private static IResult Failed(Query query, string message)
        {
            // Failure results carry only the database name and message. ActualTimeTaken keeps its
            // default.
            return new Result { Success = false, ErrorMessage = message, DBName = query.DbName };
        }
    }
}
