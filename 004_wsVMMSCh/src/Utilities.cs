/*
 * Runs a WQL query in a scope and maps each returned object through a builder into a list,
 * disposing the searcher, the collection and each object.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace wsVMMSCh {
    /// <summary>
    /// Contains utility methods
    /// </summary>
    public static class Utilities {
        public static List<T> GetEntries<T>(ManagementScope scope, string queryString, Func<ManagementObject, T> builder) {
            var query = new ObjectQuery(queryString);
            var result = new List<T>();
            using (var searcher = new ManagementObjectSearcher(scope, query))
            using (ManagementObjectCollection moCollection = searcher.Get()) {
                foreach (ManagementObject mo in moCollection) {
                    // The object is disposed right after the builder runs, so the builder must
                    // copy out values and not keep the object.
                    using (mo) {
                        result.Add(builder(mo));
                    }
                }
            }
            return result;
        }
    }
}
