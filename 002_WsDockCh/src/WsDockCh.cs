/*
 * COM-exposed entry point that forwards every call to one DockerWorker that this object owns.
 * Clients add hosts, then post queries by host, container and query name. PostQuery hands back a
 * new GUID, and the caller later checks IsQueryCompleted and reads GetResult with that ID.
 * StopWork and Dispose both stop the worker.
 */
using System;
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [Guid("BD332807-856B-4C39-99ED-EEC9169C4D07")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class WsDockCh : IWsDockCh, IDisposable
    {
        private readonly DockerWorker worker = new DockerWorker();

        public void Dispose()
        {
            worker.Stop();
        }

        public void AddHost(object connectionProperties)
        {
            // The as cast yields null when the object is not a ConnectionProperties, and that null
            // is passed on unchanged.
            var properties = connectionProperties as ConnectionProperties;
            worker.AddConnection(properties);
        }

        public Array EnumContainers(string host, int timeout)
        {
            var connection = worker.GetConnection(host);
            return connection.EnumContainers(timeout);
        }

        public string PostQuery(string host, string containerName, string query, int timeout)
        {
            var queryId = Guid.NewGuid().ToString("D");
            worker.Query(host, containerName, query.ToLowerInvariant(), queryId, timeout);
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
            return worker.GetResult(queryID);
        }

        public void StopWork()
        {
            Dispose();
        }

    }
}
