/*
 * COM-visible entry point that forwards every call to a single WMIConnectionPool. Hosts are added
 * first. After that, VMs are listed synchronously, or queries are posted by host and VM and later
 * polled by their returned ID. Disposing, directly or through StopWork, stops and then releases
 * the pool.
 */
using System;
using System.Runtime.InteropServices;
using System.Management;


namespace wsVMMSCh
{
    /// <summary>
    /// MAIN CLASS.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("69651E6B-BA67-4FF7-86C8-102B080DE4B9")]
    public sealed class WsVMMSCh : IWsVMMSCh, IDisposable
    {
        private readonly WMIConnectionPool connectionPool = new WMIConnectionPool();

        public void AddHost(object connectionProperties)
        {
            // An argument that does not implement IConnectionProperties becomes null through as
            // and is still passed on to the pool.
            var properties = connectionProperties as IConnectionProperties;
            connectionPool.AddConnection(properties);
        }

        public Array EnumVMs(string host, int timeout)
        {
            return connectionPool.GetConnection(host).EnumVMsTimeouted(timeout);
        }

        public string PostQuery(string host, string vmName, string query, int timeout)
        {
            // The ID is a fresh GUID in hyphenated D form, which callers later pass to
            // IsQueryCompleted and GetResult.
            var id = Guid.NewGuid().ToString("D");
            connectionPool.Query(host, vmName, query, id, timeout);
            return id;
        }

        public int GetResultsCount()
        {
            return connectionPool.GetResultsCount();
        }

        public void ClearResults()
        {
            connectionPool.ClearResults();
        }

        public bool IsQueryCompleted(string queryID)
        {
            return connectionPool.IsQueryCompleted(queryID);
        }

        public object GetResult(string queryID)
        {
            return connectionPool.GetResult(queryID);
        }

        public void StopWork()
        {
            Dispose();
        }

        public int InactivityTimeout
        {
            get
            {
                return connectionPool.InactivityTimeout;
            }
            set
            {
                connectionPool.InactivityTimeout = value;
            }
        }

        public void Dispose()
        {
            // The pool is told to stop before its resources are released.
            connectionPool.Stop();
            connectionPool.Dispose();
        }
    }
}
