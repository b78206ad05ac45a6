using System;
using System.Diagnostics;

namespace WsAzureCh.ParamQueries
{
    /// <summary>
    /// Template for every query: subclasses supply Name and fill the result in PerformQuery, while
    /// this class times the call and turns exceptions into error results.
    /// </summary>
    abstract class ParamQueryBase : IParamQuery
    {
        protected AzureConnection connection;

        public abstract string Name { get; }

        protected abstract void PerformQuery(string vmName, Result result);

        public ParamQueryBase(AzureConnection connection)
        {
            this.connection = connection;
        }

        public IResult Execute(string vmName)
        {
            var stopWatch = Stopwatch.StartNew();
            var result = new Result { Success = true, Query = Name.ToLowerInvariant() };
            try
            {
                PerformQuery(vmName, result);
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }
            result.ActualTimeTaken = stopWatch.ElapsedMilliseconds;
            return result;
        }
    }
}
