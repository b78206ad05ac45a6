/*
 * Pairs a WMI connection with the optional time of its last query, and hashes by the connection,
 * so records for one connection hash alike.
 */
using System;

namespace wsVMMSCh
{
    //--------------------------------------------------------------
    /// <summary>
    /// Miscellaneous information about the WS worker thread.
    /// </summary>
    //--------------------------------------------------------------
    internal class ConnectionRecord
    {
        public WMIConnection Connection { get; set; }
        public DateTime? LastQueryTime { get; set; }

        public override int GetHashCode()
        {
            return Connection.GetHashCode();
        }
    }
}
