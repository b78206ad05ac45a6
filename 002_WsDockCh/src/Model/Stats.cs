using System;
using System.Collections.Generic;

namespace WsDockCh.Model
{
    /// <summary>
    /// One sample of GET /containers/{id}/stats; members are named as the Docker Engine's JSON.
    /// </summary>
    public class Stats
    {
        public DateTime read { get; set; }

        public Dictionary<string, NetworkCounters> networks { get; set; }

        public MemoryStats memory_stats { get; set; }
    }

    public class NetworkCounters
    {
        public long rx_bytes { get; set; }

        public long tx_bytes { get; set; }
    }

    public class MemoryStats
    {
        public long usage { get; set; }

        public long limit { get; set; }
    }
}
