/*
 * Reads two stats samples of the same container about one second apart. The subclass's ResultFunc
 * turns the pair, first sample then second, into the result's data array.
 */
using System;
using System.Threading;
using WsDockCh.Model;

namespace WsDockCh
{
    /// <summary>
    /// Queries that compare two stats samples taken one second apart.
    /// </summary>
    internal abstract class StatsDiffQueryBase : ParamQueryBase
    {
        protected StatsDiffQueryBase(DockerConnection connection) : base(connection)
        {
        }

        public abstract Func<Stats, Stats, Array> ResultFunc { get; }

        protected override void PerformQuery(string containerName, Result result)
        {
            var first = connection.GetStats(containerName);
            // Because of this pause the query takes at least a second, and that second counts
            // against the worker's timeout.
            Thread.Sleep(1000);
            result.Data = ResultFunc(first, connection.GetStats(containerName));
        }
    }
}
