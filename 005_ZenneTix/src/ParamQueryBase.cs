using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using VMware.Vim;

namespace ZenneTix
{
    /// <summary>
    /// Template for every query: subclasses supply Name and fill the result in PerformQuery, while
    /// this class handles timing, the connection check and turning exceptions into error results.
    /// </summary>
    abstract class ParamQueryBase : IParamQuery
    {
        private static readonly string wrongDotNetMessage = "Check .NET 4.5 is installed.";

        protected VmWConnection connection;

        public abstract string Name { get; }

        protected abstract void PerformQuery(string vmName, Result result);

        public ParamQueryBase(VmWConnection connection) 
        {
            this.connection = connection;
        }

        #region IParamQuery Members

        public IResult Execute(string vmName, int timeout)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            
            // Alwayes return ok, if no exception. Otherwise would need to check for 'Success' flag.
            var result = new Result() { Success = true, Query = Name.ToLowerInvariant() };

            try
            {
                // Timeout setting doesn't work, thus left this for server-related: receive/send timeout, etc.
                connection.Client.ServiceTimeout = timeout * 1000; // In milliseconds

                // Check connection explicitly and automatically dispose current connection in case of any errors or perfomance degradation.
                connection.CheckConnection();

                // Checked after CheckConnection, so the vCenter flags describe the connection as
                // it stands for this call.
                if (connection.VCenterConnected && !connection.VCenterAllowed)
                {
                    // Not allowed to execute if connection to vCenter Server, and not allowed.
                    result.Success = false;
                    result.ErrorMessage = "VCenter connections are not allowed.";
                    return result;
                }

                PerformQuery(vmName, result);
                if (result.Data != null)
                {
                    // Data must be an IEnumerable, or this cast throws and the query reports
                    // failure; copying it into an object[] gives callers one array shape whatever
                    // element type the query produced.
                    result.Data = ((IEnumerable)result.Data).Cast<object>().ToArray();
                }
            }
            catch (TargetInvocationException ex)
            {
                result.Success = false;
                result.ErrorMessage = (ex.InnerException ?? ex).Message;
            }
            catch (MissingMethodException)
            {
                result.Success = false;
                result.ErrorMessage = wrongDotNetMessage;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }
            finally
            {
                stopWatch.Stop();
                // Runs in finally, so the elapsed time is recorded on early returns and on errors
                // too.
                result.ActualTimeTaken = stopWatch.ElapsedMilliseconds;
            }
            return result;
        }

        #endregion
    }
}
