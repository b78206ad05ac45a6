/*
 * Runs one query on the SmoConnection that all queries for that instance share. Execute stores the
 * timeout on the connection first, and SvcConnection then copies it to the statement timeout. It
 * calls the subclass and records the elapsed time in finally, so failed attempts are timed too.
 */
using System;
using System.Diagnostics;

namespace WsSMOCh
{
    /// <summary>
    /// Common flow for every query: apply the timeout to the connection, run the specific query
    /// and time it.
    /// </summary>
    abstract class ParamQueryBase : IParamQuery
    {
        protected SmoConnection connection;

        protected ParamQueryBase(SmoConnection _connection)
        {
            connection = _connection;
        }

        public abstract string Name { get; }

        protected abstract void PerformQuery(string dbName, Result result);

        public IResult Execute(string dbName, int timeout)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Success is not set here. It keeps Result's default unless PerformQuery sets it, and
            // only the catch clears it explicitly.
            Result result = new Result() { DBName = dbName };
            try
            {
                // This must come before PerformQuery, because SvcConnection reads Timeout each
                // time the query fetches the connection.
                connection.Timeout = timeout;
                PerformQuery(dbName, result);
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
