using System;
using WsDockCh.Model;

namespace WsDockCh
{
    internal abstract class RamQueryBase : ParamQueryBase
    {
        protected RamQueryBase(DockerConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Reads one stats sample and sets Data to the one value taken from it.
        /// </summary>
        protected void GetRamValue<T>(string containerName, Result result, Func<Stats, T> dataFunc)
        {
            result.Data = new[] { dataFunc(connection.GetStats(containerName)) };
        }
    }
}
