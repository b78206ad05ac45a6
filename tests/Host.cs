using System;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Does the monitoring host's part for a test: posts a query to a checker's COM class, polls
    /// IsQueryCompleted and returns GetResult.
    /// </summary>
    static class Host
    {
        public static dynamic Run(dynamic checker, string host, string item, string query, int timeout = 30)
        {
            string id = checker.PostQuery(host, item, query, timeout);
            var until = DateTime.UtcNow.AddSeconds(timeout + 10);
            while (!checker.IsQueryCompleted(id))
            {
                if (DateTime.UtcNow > until) throw new TimeoutException(query + " did not complete");
                Thread.Sleep(20);
            }
            return checker.GetResult(id);
        }
    }
}
