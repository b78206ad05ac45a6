using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace wsVMMSCh
{
    /// <summary>
    /// One Hyper-V host over WMI: its scope, the version of its virtualization namespace and the
    /// queries that run against it.
    /// </summary>
    internal class WMIConnection
    {
        private static readonly string vmsQuery =
            "select Name, ElementName, EnabledState from Msvm_ComputerSystem where Caption='Virtual Machine'";

        private readonly IConnectionProperties connectionProperties;
        private readonly List<IParamQuery> paramQueries;
        private readonly object sync = new object();
        private ManagementScope scope;

        public WMIConnection(IConnectionProperties connectionProperties)
        {
            this.connectionProperties = connectionProperties;
            paramQueries = new List<IParamQuery>
            {
                new CpuParamQuery(this), new CpuTotalParamQuery(this), new NicAddrParamQuery(this),
                new RamStartupParamQuery(this), new RamMaxParamQuery(this), new RamMinParamQuery(this),
                new RamUsageParamQuery(this), new RamTypeParamQuery(this), new RamPercentageParamQuery(this),
                new SnapshotsV1ParamQuery(this), new SnapshotsV2ParamQuery(this), new UptimeParamQuery(this),
                new VMNameParamQuery(this), new VMStatusParamQuery(this), new VMReplicationHealthParamQuery(this),
                new VirtualDisksV1ParamQuery(this), new VirtualDisksV2ParamQuery(this)
            };
        }

        /// <summary>
        /// 2 on root\virtualization\v2, 1 on root\virtualization; 0 until connected.
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// Connects once: to root\virtualization\v2 where the host has it, else to
        /// root\virtualization.
        /// </summary>
        public ManagementScope GetScope()
        {
            lock (sync)
            {
                if (scope == null)
                {
                    try
                    {
                        scope = Connect(@"root\virtualization\v2");
                        Version = 2;
                    }
                    catch (ManagementException)
                    {
                        scope = Connect(@"root\virtualization");
                        Version = 1;
                    }
                }
                return scope;
            }
        }

        private ManagementScope Connect(string path)
        {
            var options = new ConnectionOptions { Username = connectionProperties.Username, Password = connectionProperties.Password };
            var newScope = new ManagementScope(string.Format(@"\\{0}\{1}", connectionProperties.MachineName, path), options);
            newScope.Connect();
            return newScope;
        }

        /// <summary>
        /// Drops the scope, so the next query connects again.
        /// </summary>
        public void Disconnect()
        {
            lock (sync)
            {
                scope = null;
            }
        }

        /// <summary>
        /// Runs the query of that name (in any case) made for the host's version; another name
        /// gives a failed result.
        /// </summary>
        public IResult Query(string query, string vmName)
        {
            GetScope();
            var paramQuery = paramQueries.FirstOrDefault(q =>
                string.Equals(q.Name, query, StringComparison.OrdinalIgnoreCase) && q.SupportedVersions.Contains(Version));
            if (paramQuery == null)
                return new Result { Success = false, ErrorMessage = "Unknown query", Query = query };
            return paramQuery.Execute(vmName);
        }

        /// <summary>
        /// Lists the host's virtual machines (not the host itself); throws a TimeoutException past
        /// the timeout in seconds.
        /// </summary>
        public Array EnumVMsTimeouted(int timeout)
        {
            var task = Task.Run(() => Utilities.GetEntries(GetScope(), vmsQuery, obj => new VMEntry
            {
                Name = obj["ElementName"].ToString(),
                Guid = obj["Name"].ToString(),
                State = (ushort)obj["EnabledState"],
                StateString = ((VMStatus)obj["EnabledState"]).ToString()
            }).ToArray());
            try
            {
                if (task.Wait(TimeSpan.FromSeconds(timeout)))
                    return task.Result;
            }
            catch (AggregateException e)
            {
                throw e.InnerExceptions[0];
            }
            throw new TimeoutException("VMs enumeration timeouted");
        }
    }
}
