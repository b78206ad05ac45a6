/*
 * Runs a VM parameter query for each subclass. Execute resolves a VM's display name to its GUID
 * over WMI, hands that GUID to the subclass's PerformQuery, and returns a Result carrying success,
 * error text and elapsed time. Subclasses supply Name, SupportedVersions and PerformQuery, and use
 * EscapeWqlString when they format their own WQL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;

namespace wsVMMSCh {
    internal abstract class ParamQueryBase : IParamQuery {
        /// <summary>
        /// Querying vm guid
        /// </summary>
        private static readonly string vmGuidQueryTemplate =
            @"select Name from Msvm_ComputerSystem where ElementName='{0}'";

        protected WMIConnection wmiConnection;

        public abstract string Name { get; }

        protected abstract void PerformQuery(string vmGuid, Result result, ManagementScope scope);
        public abstract List<int> SupportedVersions { get; }

        public ParamQueryBase(WMIConnection wmiConnection) {
            this.wmiConnection = wmiConnection;
        }

        /// <summary>
        /// Executes a query
        /// </summary>
        /// <param name="vmName">Vm Name - ElementName in the newer versions of Windows System Center VMM.</param>
        public IResult Execute(string vmName) {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Success starts true and is cleared only when an exception escapes; the query name is
            // reported in lower case.
            Result result = new Result() { Success = true, Query = Name.ToLowerInvariant() };
            try {
                ManagementScope scope = wmiConnection.GetScope();
                var vmGuid = GetVmGuid(scope, vmName);
                PerformQuery(vmGuid, result, scope);
            } catch (Exception e) {
                result.Success = false;
                result.ErrorMessage = e.Message;
            } finally {
                stopwatch.Stop();
                // This runs in finally, so failed runs also report their elapsed milliseconds.
                result.ActualTimeTaken = stopwatch.ElapsedMilliseconds;
            }

            return result;
        }

        #region Utility methods

        private string GetVmGuid(ManagementScope scope, string vmName) {
            string queryString = string.Format(vmGuidQueryTemplate, EscapeWqlString(vmName));
            // If several VMs share the ElementName, only the first match returned is used.
            string vmGuid = Utilities.GetEntries(scope, queryString, obj => obj["Name"].ToString()).FirstOrDefault();
            if(string.IsNullOrWhiteSpace(vmGuid)) {
                throw new ArgumentException(string.Format("VM {0} was not found", vmName));
            }
            
            return vmGuid;
        }

        protected static string EscapeWqlString(string value) {
            if (value == null) {
                return null;
            }
            // Backslashes are doubled before quotes are escaped, so the backslash added in \' is
            // not doubled again. This keeps the value inside the quoted '{0}' literal. Example:
            // O'Brien becomes O\'Brien.
            return value.Replace(@"\", @"\\").Replace("'", @"\'");
        }
        #endregion
    }
}
