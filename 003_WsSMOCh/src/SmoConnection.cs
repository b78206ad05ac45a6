using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Common;

namespace WsSMOCh
{
    /// <summary>
    /// The connection to one SQL Server instance and the queries that run on it.
    /// </summary>
    class SmoConnection
    {
        private readonly ConnectionProperties properties;
        private ServerConnection serverConnection;

        public SmoConnection(ConnectionProperties properties)
        {
            this.properties = properties;
            var status = new StatusQuery(this);
            Queries = new Dictionary<string, IParamQuery>(StringComparer.OrdinalIgnoreCase) { { status.Name, status } };
        }

        /// <summary>
        /// By query name, without regard to case.
        /// </summary>
        public Dictionary<string, IParamQuery> Queries { get; }

        /// <summary>
        /// Seconds; set by each query before it runs.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Made on first use and kept until Disconnect, with the current query's timeout.
        /// </summary>
        public ServerConnection SvcConnection
        {
            get
            {
                if (serverConnection == null)
                    serverConnection = properties.ToServerConnection();
                serverConnection.StatementTimeout = Timeout;
                return serverConnection;
            }
        }

        public void Disconnect()
        {
            serverConnection?.Disconnect();
            serverConnection = null;
        }

        public override int GetHashCode()
        {
            return properties.GetHashCode();
        }
    }
}
