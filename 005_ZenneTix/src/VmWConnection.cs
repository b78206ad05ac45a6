/*
 * Holds one connection to a VMware vSphere endpoint and runs VM enumeration and named parameter
 * queries against it, each under a timeout in seconds. The constructor registers every query
 * object under its lowercased name, and Query looks up the chosen one by that key and runs it on a
 * task. CheckConnection connects lazily and logs in again when the session is lost. The timeout
 * paths call Disconnect, which clears serviceContent and session so that the next call reconnects
 * from scratch. Enumeration rethrows failures to its caller, while Query turns them into failed
 * Result objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VMware.Vim;
using ZenneTix.Helpers;
using ZenneTix.ParamQueries;

namespace ZenneTix
{
    class VmWConnection
    {
        #region Properties	


        /// <summary>
        /// Built once in the constructor and reused across every disconnect and reconnect.
        /// </summary>
        public VimClient Client { get; private set; }

        public IConnectionProperties ConnectionProperties { get; set; }

        /// <summary>
        /// Null means not connected; CheckConnection fills it on connect, and Disconnect clears it.
        /// </summary>
        private ServiceContent serviceContent;

        /// <summary>
        /// Null means not logged in; Login in CheckConnection sets it, and Disconnect clears it.
        /// </summary>
        private UserSession session;

        /// <summary>
        /// Keys are lowercased names and Query matches them exactly, so callers must pass
        /// lowercased query names, as ZenneTix.PostQuery does.
        /// </summary>
        private readonly Dictionary<string, IParamQuery> paramQueriesDictionary;

        /// <summary>
        /// Fetched again after each login in CheckConnection.
        /// </summary>
        public PerformanceManager PerfManager { get; set; }

        public VersionInfo ApiVersion { get; set; }

        /// <summary>
        /// When false, DoEnumVMs refuses to work against a vCenter server.
        /// </summary>
        public bool VCenterAllowed { get; set; }

        public bool VCenterConnected { get; set; }
        #endregion

        public string ServiceURL
        {
            get { return $"https://{ConnectionProperties.MachineName}/sdk"; }
        }

        public VmWConnection(IConnectionProperties connectionProperties)
        {
            ConnectionProperties = connectionProperties;
            Client = new VimClientImpl();

            var @params = new List<IParamQuery>
            {
                new VMStatusParamQuery(this),
                new UptimeParamQuery(this),
                new RamParamQuery(this),
                new NicAddrParamQuery(this),
                new DisksInfoParamQuery(this),
                new SnapshotsParamQuery(this),
                new CpuTotalPerfQuery(this),
                new RamUsagePerfQuery(this),
                new RamPercentagePerfQuery(this),
                new RamActivePerfQuery(this),
                new RamActivePercentagePerfQuery(this),
                new NetUsagePerfQuery(this),
                new DatastoreQuery(this)
            };
            // ToDictionary throws ArgumentException on a duplicate key, so each query Name must be
            // unique ignoring case.
            paramQueriesDictionary = @params.ToDictionary(li => li.Name.ToLowerInvariant(), li => li);
        }

        public VmWConnection(IConnectionProperties connectionProperties, bool vCenter) : this(connectionProperties)
        {
            VCenterAllowed = vCenter;
        }


        /// <summary>
        /// Connects when not connected (at first and after a Disconnect on timeout), then logs in
        /// again whenever there is no session or the server no longer reports a current one.
        /// </summary>
        public void CheckConnection()
        {
            if (serviceContent == null)
            {
                // The returned service content supplies the API version, and the API type that
                // marks a vCenter server.
                serviceContent = Client.Connect(ServiceURL);
                ApiVersion = new VersionInfo(serviceContent.About.ApiVersion);
                VCenterConnected = string.Equals("VirtualCenter", serviceContent.About.ApiType,
                    StringComparison.OrdinalIgnoreCase);
            }

            // The view is fetched on every call so that CurrentSession reflects the server's state
            // at that moment.
            var sessionManager = (SessionManager)Client.GetView(serviceContent.SessionManager, null);

            // A null CurrentSession means the server no longer holds the session, so a new login
            // is needed even though the local session field is set.
            if ((session == null) || (sessionManager.CurrentSession == null))

            {

                session = Client.Login(ConnectionProperties.Username, ConnectionProperties.Password);
                PerfManager = (PerformanceManager)Client.GetView(serviceContent.PerfManager, null);

              
            }
        }

        /// <summary>
        /// Errors are swallowed because this also runs after a timeout, when the session may
        /// already be broken. The next call connects and logs in again.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                Client.Logout();
                Client.Disconnect();
            }
            catch (Exception)
            {
            }
            serviceContent = null;
            session = null;
        }

        /// <summary>
        /// Runs DoEnumVMs on a task and waits up to timeout seconds for it. A completed task
        /// returns its array; on a timeout the connection is dropped and a TimeoutException is
        /// thrown.
        /// </summary>
        internal Array EnumVMs(int timeout)
        {
            var enumTask = System.Threading.Tasks.Task.Factory.StartNew(() => DoEnumVMs(timeout));
            try
            {
                if (enumTask.Wait(TimeSpan.FromSeconds(timeout)) && enumTask.IsCompleted)
                    return enumTask.Result;

                if (enumTask.IsFaulted)
                {
                    if (enumTask.Exception != null) throw enumTask.Exception.InnerExceptions[0];

                    throw new InvalidOperationException("VMs enumeration failed due to unknown exception");
                }

                // The task is not cancelled and may still run; disconnecting clears the state so
                // that the next call connects afresh.
                Disconnect();
                throw new TimeoutException("Operation was timeouted");
            }
            catch (AggregateException agge)
            {
                // A faulted task makes Wait throw AggregateException, and only its first inner
                // exception reaches the caller.
                throw agge.InnerExceptions[0];
            }
        }

        private Array DoEnumVMs(int timeout)
        {
            // The timeout is given in seconds and multiplied by 1000 here, so 30 becomes 30000.
            Client.ServiceTimeout = timeout*1000;

            CheckConnection();

            // Checked only after connecting, because the API type is known only once the service
            // content is read.
            if (VCenterConnected && !VCenterAllowed)
            {
                throw new Exception("VCenter connections are not allowed.");
            }

            // Fetches every VirtualMachine view with no start entity, filter or property list.
            var vms = Client.FindEntityViews(typeof(VirtualMachine), null, null, null).Cast<VirtualMachine>().ToList();
            // The tools status decides both address fields, and without running tools both carry
            // the placeholder text. IPAddresses flattens the address lists of every guest NIC into
            // one object array.
            return vms
                .Select(vm => new VMEntry
                {
                    Name = vm.Name,
                    State = (int)vm.Runtime.PowerState,
                    StateString = vm.Runtime.PowerState.ToString("G"),
                    PrimaryIP =
                    "guestToolsRunning".Equals(vm.Guest.ToolsRunningStatus, StringComparison.OrdinalIgnoreCase)
                    ? vm.Guest.IpAddress
                    : "n/a (tools are not running)",
                    IPAddresses =
                    (
                        "guestToolsRunning".Equals(vm.Guest.ToolsRunningStatus,
                            StringComparison.OrdinalIgnoreCase)
                        ? vm.Guest.Net.SelectMany(n => n.IpAddress).ToArray()
                        : new[] { "n/a (tools are not running)" }
                    ).Cast<object>().ToArray()
                }).ToArray();
        }

        /// <summary>
        /// Looks up the query by its exact key, runs it on a task that also receives the timeout,
        /// and waits up to that many seconds. An unknown name, a fault and a timeout each return a
        /// Result with Success false.
        /// </summary>
        public IResult Query(string query, string vm, int timeout)
        {
            // Unknown request, report error
            if (!paramQueriesDictionary.ContainsKey(query))
                return new Result
                {
                    Success = false,
                    ErrorMessage = "Unknown query"
                };

            var requestTask = System.Threading.Tasks.Task.Factory.StartNew(() => paramQueriesDictionary[query].Execute(vm, timeout));

            // A query that faults or times out comes back as a failed Result, so callers never get
            // an exception here: Wait rethrows a fault as AggregateException, handled below.
            try
            {
                if (requestTask.Wait(TimeSpan.FromSeconds(timeout)) && requestTask.IsCompleted)
                    return requestTask.Result;
            }
            catch (AggregateException)
            {
            }

            // Reached after the catch above when the query threw. The message is the full ToString
            // of the first inner exception, so the stack trace is included.
            if (requestTask.IsFaulted)
            {
                if (requestTask.Exception != null)
                    return new Result { Success = false, ErrorMessage = requestTask.Exception.InnerExceptions[0].ToString() };

                return new Result { Success = false, ErrorMessage = "Query failed due to unknown error" };
            }

            // The query neither completed nor faulted in time, so the connection is dropped and
            // the next call reconnects and logs in again.
            var result = new Result { Success = false, ErrorMessage = "Query timeouted" };
            Disconnect();
            return result;
        }
    }
}
