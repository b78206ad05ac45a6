using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ZenneTix
{
    /// <summary>
    /// Keeps the connections by host name (MachineName) and runs posted queries in order on one
    /// background thread, storing each result under its query ID.
    /// </summary>
    internal class VmWareWorker
    {
        private class PostedQuery
        {
            public string Host;
            public string VmName;
            public string QueryString;
            public string QueryID;
            /// <summary>
            /// Seconds.
            /// </summary>
            public int Timeout;
        }

        /// <summary>
        /// Only these members (and AddConnection) call into VmWConnection, out of line: Mono needs
        /// VMware.Vim to compile such a call, and a worker without connections runs without it.
        /// </summary>
        private class ConnectionRecord
        {
            public VmWConnection Connection;
            public DateTime? LastQueryTime;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IResult Query(PostedQuery query)
            {
                return Connection.Query(query.QueryString, query.VmName, query.Timeout);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Disconnect()
            {
                Connection.Disconnect();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AllowVCenter(bool allowed)
            {
                Connection.VCenterAllowed = allowed;
            }
        }

        private readonly ConcurrentDictionary<string, ConnectionRecord> connections =
            new ConcurrentDictionary<string, ConnectionRecord>(StringComparer.OrdinalIgnoreCase);

        private readonly ConcurrentDictionary<string, IResult> results = new ConcurrentDictionary<string, IResult>();

        private readonly BlockingCollection<PostedQuery> queries = new BlockingCollection<PostedQuery>();

        private bool vCenterAllowed;

        public VmWareWorker()
        {
            new Thread(Work) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Handed on to every connection, those there now and those added later.
        /// </summary>
        public bool VCenterAllowed
        {
            get { return vCenterAllowed; }
            set
            {
                vCenterAllowed = value;
                foreach (var record in connections.Values)
                    record.AllowVCenter(value);
            }
        }

        /// <summary>
        /// Seconds; a connection with no query for that long is disconnected and dropped. 0 keeps
        /// connections, and so does a connection that was never queried.
        /// </summary>
        public int InactivityTimeout { get; set; }

        public void AddConnection(IConnectionProperties properties)
        {
            connections[properties.MachineName] = new ConnectionRecord { Connection = new VmWConnection(properties, VCenterAllowed) };
        }

        /// <summary>
        /// Null when no connection was added for this host.
        /// </summary>
        public VmWConnection GetConnection(string host)
        {
            ConnectionRecord record;
            return connections.TryGetValue(host, out record) ? record.Connection : null;
        }

        public void Query(string host, string vmName, string query, string queryID, int timeout)
        {
            queries.Add(new PostedQuery { Host = host, VmName = vmName, QueryString = query, QueryID = queryID, Timeout = timeout });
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
            foreach (var record in connections.Values)
                record.Disconnect();
        }

        private void Work()
        {
            while (!queries.IsCompleted)
            {
                PostedQuery query;
                if (queries.TryTake(out query, 1000))
                    results[query.QueryID] = Run(query);
                DropIdle();
            }
        }

        private IResult Run(PostedQuery query)
        {
            ConnectionRecord record;
            if (!connections.TryGetValue(query.Host, out record))
                return new Result { Success = false, ErrorMessage = $"No connection for {query.Host} found", Query = query.QueryString };
            try
            {
                // VmWConnection.Query waits for the query itself and gives a failed result past
                // the timeout.
                return record.Query(query);
            }
            catch (Exception e)
            {
                return new Result { Success = false, ErrorMessage = e.GetBaseException().Message, Query = query.QueryString };
            }
            finally
            {
                record.LastQueryTime = DateTime.UtcNow;
            }
        }

        private void DropIdle()
        {
            if (InactivityTimeout <= 0)
                return;
            var idleSince = DateTime.UtcNow.AddSeconds(-InactivityTimeout);
            foreach (var pair in connections.Where(p => p.Value.LastQueryTime < idleSince).ToList())
            {
                ConnectionRecord record;
                if (connections.TryRemove(pair.Key, out record))
                    record.Disconnect();
            }
        }
    }
}
