using System;
using System.Diagnostics;

namespace WsDockCh
{
    /// <summary>
    /// Common flow for every query: run the specific query and time the whole attempt.
    /// </summary>
    internal abstract class ParamQueryBase : IParamQuery
    {
        protected DockerConnection connection;

        public abstract string Name { get; }

        protected abstract void PerformQuery(string containerName, Result result);

        protected ParamQueryBase(DockerConnection connection)
        {
            this.connection = connection;
        }

        public IResult Execute(string containerName)
        {
            var stopwatch = Stopwatch.StartNew();
            // Success starts true and is cleared by the query or by an exception.
            var result = new Result { Success = true, Query = Name.ToLowerInvariant() };
            try
            {
                PerformQuery(containerName, result);
            }
            catch (Exception e)
            {
                result.Success = false;
                result.ErrorMessage = e.Message;
            }
            finally
            {
                result.ActualTimeTaken = stopwatch.ElapsedMilliseconds;
            }
            return result;
        }
    }
}
