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
        private readonly ConcurrentDictionary<string, DockerConnection> connections =
            new ConcurrentDictionary<string, DockerConnection>(StringComparer.OrdinalIgnoreCase);

        private readonly ConcurrentDictionary<string, IResult> results = new ConcurrentDictionary<string, IResult>();

        // Timeout in seconds.
        private readonly BlockingCollection<(string Host, string Container, string Query, string ID, int Timeout)> queries =
            new BlockingCollection<(string, string, string, string, int)>();

        public DockerWorker()
        {
            new Thread(() =>
            {
                foreach (var query in queries.GetConsumingEnumerable())
                    results[query.ID] = Run(query.Host, query.Container, query.Query, query.Timeout);
            }) { IsBackground = true }.Start();
        }

        public void AddConnection(ConnectionProperties properties)
        {
            connections[properties.MachineName] = new DockerConnection(properties);
        }

        /// <summary>
        /// Null when no connection was added for this host.
        /// </summary>
        public DockerConnection GetConnection(string host)
        {
            connections.TryGetValue(host, out var connection);
            return connection;
        }

        public void Query(string host, string containerName, string query, string queryID, int timeout)
        {
            queries.Add((host, containerName, query, queryID, timeout));
        }

        public int GetResultsCount() => results.Count;

        public void ClearResults() => results.Clear();

        public bool IsQueryCompleted(string queryID) => results.ContainsKey(queryID);

        public IResult GetResult(string queryID) => results.TryGetValue(queryID, out var result) ? result : null;

        public void Stop() => queries.CompleteAdding();

        private IResult Run(string host, string containerName, string query, int timeout)
        {
            var message = "Unknown query";
            if (GetConnection(host) is not DockerConnection connection)
                message = $"No connection for {host} found";
            else if (connection.Queries.TryGetValue(query, out var paramQuery))
                try
                {
                    var task = Task.Run(() => paramQuery.Execute(containerName));
                    if (task.Wait(TimeSpan.FromSeconds(timeout)))
                        return task.Result;
                    message = "Query timeouted";
                }
                catch (Exception e)
                {
                    message = e.GetBaseException().Message;
                }
            return new Result { Success = false, ErrorMessage = message, Query = query };
        }
    }
}
