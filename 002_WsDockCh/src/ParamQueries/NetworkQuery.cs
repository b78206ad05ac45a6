/*
 * Turns two Stats snapshots into network speeds for each interface, through the ResultFunc
 * override of StatsDiffQueryBase.
 */
using System;
using System.Linq;
using WsDockCh.Model;

namespace WsDockCh.ParamQueries
{
    internal class NetworkQuery : StatsDiffQueryBase
    {
        private static readonly string name = "Network";

        private readonly Func<Stats, Stats, Array> resultFunc = (s1, s2) =>
        {
            var timeDelta = (s2.read - s1.read).TotalSeconds;
            // Inner join on interface name, so an interface found in only one of the two snapshots
            // is left out.
            var list = (from pair in s2.networks
                        join valuePair in s1.networks on pair.Key equals valuePair.Key
                        select new NetworkStats
                        {
                            Name = pair.Key,
                            TxSpeed = Math.Round((pair.Value.tx_bytes - valuePair.Value.tx_bytes) / 1024.0 / timeDelta, 3),
                            RxSpeed = Math.Round((pair.Value.rx_bytes - valuePair.Value.rx_bytes) / 1024.0 / timeDelta, 3)
                        }).ToList();
            return list.ToArray();
        };

        public NetworkQuery(DockerConnection connection) : base(connection)
        {
        }

        public override string Name
        {
            get { return name; }
        }

        public override Func<Stats, Stats, Array> ResultFunc
        {
            get { return resultFunc; }
        }
    }
}
