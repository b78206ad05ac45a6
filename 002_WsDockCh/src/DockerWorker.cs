/*
 * Keeps COM callers off slow Docker calls. Query only enqueues a PostedQuery. One background
 * thread, started in the constructor, takes the queries in arrival order, runs each against the
 * connection for its host and stores the outcome under the query ID. Results stay until
 * ClearResults, so callers can poll IsQueryCompleted and GetResult. Stop lets the thread finish
 * the queue and then end.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace WsDockCh
{
    /// <summary>
    /// Keeps the connections by host name and runs posted queries in order on one background
    /// thread, each result stored under its query ID.
    /// </summary>
    internal class DockerWorker
    {
        private class PostedQuery
        {
            public string Host;
            public string Container;
            public string QueryString;
            public string QueryID;
            // Seconds.
            public int Timeout;
        }

        /// <summary>
        /// Host lookup ignores case, so "HOST1" finds a connection that was added as "host1".
        /// </summary>
        private readonly ConcurrentDictionary<string, DockerConnection> connections =
            new ConcurrentDictionary<string, DockerConnection>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keyed by query ID, matched case-sensitively. A reused ID overwrites the earlier result.
        /// </summary>
        private readonly ConcurrentDictionary<string, IResult> results = new ConcurrentDictionary<string, IResult>();

        private readonly BlockingCollection<PostedQuery> queries = new BlockingCollection<PostedQuery>();

        public DockerWorker()
        {
            // A background thread does not keep the process alive. Work blocks until a query is
            // queued.
            new Thread(Work) { IsBackground = true }.Start();
        }

        public void AddConnection(ConnectionProperties properties)
        {
            // Adding the same MachineName again replaces the connection together with its query
            // set.
            connections[properties.MachineName] = new DockerConnection(properties);
        }

        /// <summary>
        /// Null when no connection was added for this host.
        /// </summary>
        public DockerConnection GetConnection(string host)
        {
            DockerConnection connection;
            connections.TryGetValue(host, out connection);
            return connection;
        }

        public void Query(string host, string containerName, string query, string queryID, int timeout)
        {
            // After Stop has called CompleteAdding, Add throws InvalidOperationException.
            queries.Add(new PostedQuery { Host = host, Container = containerName, QueryString = query, QueryID = queryID, Timeout = timeout });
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

        public void Stop()
        {
            queries.CompleteAdding();
        }

        private void Work()
        {
            // GetConsumingEnumerable blocks while the queue is empty. It ends only when
            // CompleteAdding has been called and the queue has drained.
            foreach (var query in queries.GetConsumingEnumerable())
                results[query.QueryID] = Run(query);
        }

        private IResult Run(PostedQuery query)
        {
            // This message stays when the host is known but the name misses the lower-cased keys,
            // for example "Status".
            var message = "Unknown query";
            var connection = GetConnection(query.Host);
            IParamQuery paramQuery;
            if (connection == null)
                message = $"No connection for {query.Host} found";
            else if (connection.Queries.TryGetValue(query.QueryString, out paramQuery))
            {
                try
                {
                    // Running on a pool task lets a hung call be abandoned after Timeout seconds.
                    // The abandoned task keeps running while the next query starts.
                    var task = Task.Run(() => paramQuery.Execute(query.Container));
                    if (task.Wait(TimeSpan.FromSeconds(query.Timeout)))
                        return task.Result;
                    message = "Query timeouted";
                }
                catch (Exception e)
                {
                    // A faulted task makes Wait throw an AggregateException. GetBaseException
                    // returns the innermost exception.
                    message = e.GetBaseException().Message;
                }
            }
            // Every failure path ends here with Success false and the query text as it was posted.
            return new Result { Success = false, ErrorMessage = message, Query = query.QueryString };
        }
    }
}
