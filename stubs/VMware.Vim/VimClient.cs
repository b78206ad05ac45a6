// Stands in for VMware.Vim, PowerCLI's vSphere client library: the client, its session and the
// performance manager, working on the in-memory servers of Server.cs instead of the network.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;

namespace VMware.Vim
{
    public class ManagedObjectReference
    {
        public string Type, Value;
    }

    public class ViewBase
    {
        public ManagedObjectReference MoRef;
    }

    public class EntityViewBase : ViewBase
    {
        public string Name;
    }

    public class AboutInfo
    {
        public string ApiVersion, ApiType;
    }

    public class ServiceContent
    {
        public AboutInfo About;
        public ManagedObjectReference SessionManager, PerfManager;
    }

    public class UserSession
    {
        public string Key;
    }

    public class SessionManager : ViewBase
    {
        /// <summary>
        /// Null once the session was logged out on the server or dropped by the client.
        /// </summary>
        public UserSession CurrentSession;
    }

    public class VimClientImpl : VimClient { }

    /// <summary>
    /// One client talks to the server named by the host of the URL given to Connect.
    /// </summary>
    public class VimClient
    {
        private Server server;
        private UserSession session;

        /// <summary>
        /// Milliseconds; kept only, since the stand-in never times out.
        /// </summary>
        public int ServiceTimeout { get; set; }

        public ServiceContent Connect(string url)
        {
            var host = new Uri(url).Host;
            lock (Server.Servers) Server.Servers.TryGetValue(host, out server);
            if (server == null)
                throw new WebException($"The remote name could not be resolved: '{host}'");
            return new ServiceContent
            {
                About = new AboutInfo { ApiVersion = server.ApiVersion, ApiType = server.ApiType },
                SessionManager = new ManagedObjectReference { Type = "SessionManager", Value = "SessionManager" },
                PerfManager = new ManagedObjectReference { Type = "PerformanceManager", Value = "PerfMgr" }
            };
        }

        public UserSession Login(string userName, string password)
        {
            if (userName == null || !server.Users.TryGetValue(userName, out var p) || p != password)
                throw new InvalidOperationException("Cannot complete login due to an incorrect user name or password.");
            session = new UserSession { Key = Guid.NewGuid().ToString() };
            lock (server.Sessions) server.Sessions.Add(session.Key);
            return session;
        }

        public void Logout()
        {
            if (session != null) lock (server.Sessions) server.Sessions.Remove(session.Key);
            session = null;
        }

        /// <summary>
        /// Drops the session and the server locally; the client must Connect again.
        /// </summary>
        public void Disconnect()
        {
            session = null;
            server = null;
        }

        /// <summary>
        /// The session manager can be read without a session; any other object needs one. Null
        /// when there is no such object.
        /// </summary>
        public ViewBase GetView(ManagedObjectReference moRef, string[] properties)
        {
            if (server == null)
                throw new InvalidOperationException("The client is not connected.");
            if (moRef.Type == "SessionManager")
            {
                bool live;
                lock (server.Sessions) live = session != null && server.Sessions.Contains(session.Key);
                return new SessionManager { MoRef = moRef, CurrentSession = live ? session : null };
            }
            Authenticated();
            if (moRef.Type == "PerformanceManager")
                return new PerformanceManager { MoRef = moRef, server = server };
            return server.Entities.FirstOrDefault(e => e.MoRef.Type == moRef.Type && e.MoRef.Value == moRef.Value);
        }

        /// <summary>
        /// All objects of the type on the server; filter and properties are not used.
        /// </summary>
        public List<EntityViewBase> FindEntityViews(Type viewType, ManagedObjectReference beginEntity, NameValueCollection filter, string[] properties)
        {
            Authenticated();
            System.Threading.Thread.Sleep(server.Latency);
            return server.Entities.Where(viewType.IsInstanceOfType).ToList();
        }

        private void Authenticated()
        {
            lock (server.Sessions)
                if (session == null || !server.Sessions.Contains(session.Key))
                    throw new InvalidOperationException("The session is not authenticated.");
        }
    }

    public class ElementDescription
    {
        public string Key;
    }

    public class PerfCounterInfo
    {
        public int Key;
        public ElementDescription GroupInfo, NameInfo, UnitInfo;
    }

    public class PerfMetricId
    {
        public int CounterId;
        public string Instance;
    }

    public class PerfQuerySpec
    {
        public ManagedObjectReference Entity;
        public PerfMetricId[] MetricId;
        public int? IntervalId, MaxSample;
    }

    public class PerfEntityMetric
    {
        public PerfMetricIntSeries[] Value;
    }

    public class PerfMetricIntSeries
    {
        public long[] Value;
    }

    /// <summary>
    /// Real-time statistics only: a powered-off VM has none.
    /// </summary>
    public class PerformanceManager : ViewBase
    {
        internal Server server;

        public PerfCounterInfo[] PerfCounter => server.Counters.ToArray();

        public PerfMetricId[] QueryAvailablePerfMetric(ManagedObjectReference entity, DateTime? beginTime, DateTime? endTime, int? intervalId)
        {
            if (server.Entities.OfType<VirtualMachine>().Any(v => v.MoRef.Value == entity.Value && v.Runtime.PowerState != VirtualMachinePowerState.poweredOn))
                return new PerfMetricId[0];
            return server.Samples.Keys.Where(k => k.Item1 == entity.Value)
                .Select(k => new PerfMetricId { CounterId = k.Item2, Instance = k.Item3 }).ToArray();
        }

        /// <summary>
        /// Gives the last MaxSample samples of each asked series.
        /// </summary>
        public PerfEntityMetric[] QueryPerf(PerfQuerySpec[] querySpec)
        {
            return querySpec.Select(q => new PerfEntityMetric
            {
                Value = q.MetricId.Select(m =>
                {
                    var values = server.Samples[Tuple.Create(q.Entity.Value, m.CounterId, m.Instance)];
                    return new PerfMetricIntSeries { Value = values.Skip(values.Count - (q.MaxSample ?? values.Count)).ToArray() };
                }).ToArray()
            }).ToArray();
        }
    }
}
