/*
 * Exercises ZenneTix against VMware.Vim servers built by Esx. The constructor builds esx with one
 * host, two datastores and VMs web and db, then registers it. Q posts a query through Host.Run and
 * renders its data with Show, or prefixes the error with "! ", so each assertion compares a single
 * string. The static sessions and latency delegates capture the server most recently built by Esx,
 * so tests can read its session count and slow it down.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using VMware.Vim;
using Xunit;

namespace Tests
{
    /// <summary>
    /// VMware.Vim.dll is not beside the tests: ZenneTix loads it from PowerCliRoot (or a module
    /// folder), so stand-in setup runs in NoInlining methods, after PowerCliRoot is set.
    /// </summary>
    public class VMwareTests : IDisposable
    {
        /// <summary>
        /// Resolved from the test output folder and used as PowerCliRoot, so ZenneTix can find
        /// VMware.Vim.dll there.
        /// </summary>
        static readonly string Vim = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/VMware.Vim/bin/Debug/net48/"));
        static Func<int> sessions;
        static Action<int> latency;
        /// <summary>
        /// xUnit creates this per test; Dispose stops it.
        /// </summary>
        readonly dynamic c = new ZenneTix.ZenneTix { PowerCliRoot = Vim };

        public VMwareTests()
        {
            Esx("esx", false);
            Add("esx");
        }

        public void Dispose() => c.StopWork();

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Esx(string name, bool vCenter)
        {
            // Server.Add registers the server under its name. With the vCenter flag set, ZenneTix
            // refuses the server unless its VCenter property is set.
            var s = Server.Add(name, vCenter, "root", "pw");
            sessions = () => s.SessionCount;
            latency = ms => s.Latency = ms;
            var h = s.AddHost("esx1", 8192);
            s.AddDatastore(h, "ds1", 1000, 250);
            s.AddDatastore(h, "ds2", 2000, 2000);
            // web gets 2048 MB and the value 100, which VMUptime returns within 100–110. db gets
            // null there and reports 0.
            var web = s.AddVM("web", 2048, 100);
            // Adapter 2 is added first, yet NicAddresses lists 00:01 first, and the first IP that
            // EnumVMs shows is adapter 2's.
            s.AddNic(web, "Network adapter 2", "00:02", "192.0.2.12");
            s.AddNic(web, "Network adapter 1", "00:01", "192.0.2.11", "fe80::1");
            s.AddDisk(web, "[ds1] web/web.vmdk", 10240);
            s.AddDisk(web, "[ds2] web/web_1.vmdk", 512);
            ((VirtualDisk)web.Config.Hardware.Device.Last()).CapacityInBytes = null;
            var root = s.AddSnapshot(web, null, "base", new DateTime(2024, 1, 1));
            // b is added before a, but Snapshots lists base, a, b by date.
            s.AddSnapshot(web, root, "b", new DateTime(2024, 3, 1));
            s.AddSnapshot(web, root, "a", new DateTime(2024, 2, 1));
            s.AddVM("db", 4096, null);
            s.AddSamples(web, "cpu.usage.percent", "", 9000, 4000, 5000, 4550);
            s.AddSamples(web, "cpu.usage.percent", "0", 10000);
            // Rows with an instance name ("0", "vmnic0") sit beside the aggregate "" rows.
            // NetUsage expects 15, the mean of 10 and 20, so vmnic0's 99 is left out.
            s.AddSamples(web, "net.usage.kiloBytesPerSecond", "", 10, 20);
            s.AddSamples(web, "net.usage.kiloBytesPerSecond", "vmnic0", 99);
            // 1<<20 KB is 1024 MB consumed, 50% of web's 2048; 1<<19 KB active is 512 MB, 25%.
            s.AddSamples(web, "mem.consumed.kiloBytes", "", 1 << 20);
            s.AddSamples(web, "mem.active.kiloBytes", "", 1 << 19);
            // Host figures: 1<<22 KB = 4096 MB, 50% of esx1's 8192; 1<<21 KB = 2048 MB, 25%.
            s.AddSamples(h, "mem.consumed.kiloBytes", "", 1 << 22);
            s.AddSamples(h, "mem.active.kiloBytes", "", 1 << 21);
        }

        /// <summary>
        /// Adding the same host again replaces its credentials; Results uses this to switch to a
        /// bad password and back.
        /// </summary>
        void Add(string host, string password = "pw") =>
            c.AddHost(new ZenneTix.ConnectionProperties { MachineName = host, Username = "root", Password = password });

        string Q(string item, string query, string host = "esx")
        {
            var r = Host.Run(c, host, item, query);
            return r.Success ? Show(r.Data) : "! " + r.ErrorMessage;
        }

        /// <summary>
        /// Recursive rendering: arrays are joined by ";", strings, primitives and dates use the
        /// invariant culture, and any other object becomes its property values joined by spaces.
        /// For example, a snapshot becomes "base 01/01/2024 00:00:00".
        /// </summary>
        static string Show(object o) => o is Array a ? string.Join(";", a.Cast<object>().Select(Show))
            : o is string || o.GetType().IsPrimitive || o is DateTime ? Convert.ToString(o, CultureInfo.InvariantCulture)
            : string.Join(" ", o.GetType().GetProperties().Select(p => Show(p.GetValue(o))));

        [Fact]
        public void PowerCli()
        {
            // The module search runs once per process, so the PSModulePath case gets its own domain.
            var domain = AppDomain.CreateDomain("psm", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The environment variable is process-wide, so finally resets it even when the
                // assertion fails.
                Environment.SetEnvironmentVariable("PSModulePath", Vim);
                domain.DoCallBack(InModuleFolder);
                // "True 2" means the library was found and both VMs were enumerated.
                Assert.Equal("True 2", domain.GetData("found"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PSModulePath", null);
                AppDomain.Unload(domain);
            }
            // An empty folder as PowerCliRoot makes IsVmWareVimPresent false; restoring the path
            // makes it true again.
            var empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            c.PowerCliRoot = empty;
            Assert.False(c.IsVmWareVimPresent());
            Directory.Delete(empty);
            c.PowerCliRoot = Vim;
            Assert.True(c.IsVmWareVimPresent());
        }

        static void InModuleFolder()
        {
            // PowerCliRoot points nowhere, so the library can only be found through PSModulePath.
            dynamic z = new ZenneTix.ZenneTix { PowerCliRoot = "/nonexistent" };
            // Static fields are per AppDomain, so the server must be built again inside this
            // domain.
            Esx("esx", false);
            z.AddHost(new ZenneTix.ConnectionProperties { MachineName = "esx", Username = "root", Password = "pw" });
            // The outcome crosses back to the test's domain as a string through SetData.
            AppDomain.CurrentDomain.SetData("found", $"{z.IsVmWareVimPresent()} {z.EnumVMs("esx", 10).Length}");
            z.StopWork();
        }

        [Fact]
        public void Enum()
        {
            var vms = ((Array)c.EnumVMs("esx", 10)).Cast<object>().Select(Show);
            Assert.Equal("web 1 poweredOn 192.0.2.12 192.0.2.12;192.0.2.11;fe80::1|db 0 poweredOff n/a (tools are not running) n/a (tools are not running)",
                string.Join("|", vms));
            // A timed-out enumeration disconnects; the next call connects again.
            latency(1500);
            // A 1.5-second delay against a 1-second timeout makes EnumVMs throw. With the delay
            // removed, the next call reconnects and lists both VMs.
            Assert.ThrowsAny<TimeoutException>(() => { c.EnumVMs("esx", 1); });
            latency(0);
            Assert.Equal(2, c.EnumVMs("esx", 10).Length);
            Assert.True(new ZenneTix.ConnectionProperties { MachineName = "esx" }.Equals(new ZenneTix.ConnectionProperties { MachineName = "esx" }));
            // Building vc rebinds sessions and latency to the vCenter server.
            Esx("vc", true);
            Add("vc");
            // A vCenter server is refused, by EnumVMs and as a query error, until VCenter is set.
            var e = Assert.ThrowsAny<Exception>(() => { c.EnumVMs("vc", 10); });
            Assert.Equal("VCenter connections are not allowed.", e.Message);
            Assert.Equal("! VCenter connections are not allowed.", Q("web", "VMStatus", "vc"));
            c.VCenter = true;
            Assert.Equal(2, c.EnumVMs("vc", 10).Length);
            Assert.Equal("poweredOn", Q("web", "VMStatus", "vc"));
        }

        [Fact]
        public void Vm()
        {
            Assert.Equal("poweredOn", Q("web", "VMStatus"));
            // An item may also be a managed object reference string instead of a VM name; here it
            // names db, the powered-off VM.
            Assert.Equal("poweredOff", Q("VirtualMachine-vm-5", "vmstatus"));
            Assert.InRange(int.Parse(Q("web", "VMUptime")), 100, 110);
            Assert.Equal("0", Q("db", "VMUptime"));
            Assert.Equal("! VM 'x' was not found.", Q("x", "VMStatus"));
        }

        [Fact]
        public void Ram()
        {
            Assert.Equal("2048", Q("web", "RAM"));
            string All(string item) => string.Join(" ", new[] { "RAMUsage", "RAMPercentage", "RAMActive", "RAMActivePercentage" }.Select(q => Q(item, q)));
            Assert.Equal("1024 50 512 25", All("web"));
            // host: with no name picks the server's only host and gives the same figures as
            // host:esx1.
            Assert.Equal("4096 50 2048 25", All("host:"));
            Assert.Equal("4096 50 2048 25", All("host:esx1"));
            // Memory usage queries fail for a powered-off VM.
            Assert.Equal("! VM 'db' is not running.", Q("db", "RAMUsage"));
            Assert.Equal("! VM 'db' is not running.", Q("db", "RAMPercentage"));
        }

        [Fact]
        public void Perf()
        {
            Assert.Equal("45", Q("web", "CPUTotal"));
            Assert.Equal("15", Q("web", "NetUsage"));
        }

        [Fact]
        public void Config()
        {
            Assert.Equal("00:01;00:02", Q("web", "NicAddresses"));
            Assert.Equal("[ds1] web/web.vmdk 10240;[ds2] web/web_1.vmdk 512", Q("web", "VirtualDisks"));
            Assert.Equal("base 01/01/2024 00:00:00;a 02/01/2024 00:00:00;b 03/01/2024 00:00:00", Q("web", "Snapshots"));
            Assert.Equal("", Q("db", "Snapshots"));
        }

        [Fact]
        public void Datastore()
        {
            // Each datastore prints its name, its two sizes, then a percentage: 250 of 1000 = 25.
            Assert.Equal("ds1 1000 250 25;ds2 2000 2000 100", Q("host:", "Datastore"));
            Assert.Equal("ds1 1000 250 25;ds2 2000 2000 100", Q("host:esx1", "Datastore"));
            Assert.Equal("! Host 'host:x' was not found.", Q("host:x", "Datastore"));
            // Datastore is refused for VM items.
            Assert.Equal("! This query makes sense only for hosts.", Q("web", "Datastore"));
        }

        [Fact]
        public void Results()
        {
            Assert.Equal("! Unknown query", Q("web", "Nope"));
            Assert.Equal("! No connection for x found", Q("web", "RAM", "x"));
            // Both failures are counted.
            Assert.Equal(2, c.GetResultsCount());
            c.ClearResults();
            Assert.Equal(0, c.GetResultsCount());
            Add("esx", "bad");
            // Login failures come back as query errors.
            Assert.StartsWith("! Cannot complete login", Q("web", "RAM"));
            Add("esx");
            c.InactivityTimeout = 1;
            // One query opens one session. After 3.5 idle seconds against a 1-second timeout the
            // session is closed and the host is no longer connected.
            Q("web", "RAM");
            Assert.Equal(1, sessions());
            Thread.Sleep(3500);
            Assert.Equal(0, sessions());
            Assert.Equal("! No connection for esx found", Q("web", "RAM"));
            c.StopWork();
            Assert.ThrowsAny<InvalidOperationException>(() => { c.PostQuery("esx", "web", "RAM", 5); });
        }
    }
}
