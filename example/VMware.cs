using System;
using System.IO;
using System.Runtime.CompilerServices;
using VMware.Vim;

static partial class Program
{
    /// <summary>
    /// vmware HOST: fills the VMware.Vim stand-in with an ESXi server named HOST (user root,
    /// password secret) and queries its VM "web" and its host. ZenneTix loads VMware.Vim from
    /// PowerCliRoot, here the stand-in's build folder.
    /// </summary>
    static void VMware(string host, string[] rest)
    {
        dynamic checker = new ZenneTix.ZenneTix();
        checker.PowerCliRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/VMware.Vim/bin/Debug/net48/"));
        Print("IsVmWareVimPresent", (object)checker.IsVmWareVimPresent(), "");
        VMwareServer(host);
        checker.AddHost(new ZenneTix.ConnectionProperties { MachineName = host, Username = "root", Password = "secret" });
        Print("EnumVMs", (object)checker.EnumVMs(host, 30), "");
        Query(checker, host, "web", "VMStatus", "VMUptime", "RAM", "RAMUsage", "RAMPercentage", "RAMActive",
            "RAMActivePercentage", "CPUTotal", "NetUsage", "NicAddresses", "VirtualDisks", "Snapshots", "Datastore");
        Query(checker, host, "host:", "RAMUsage", "RAMPercentage", "RAMActive", "RAMActivePercentage", "CPUTotal", "Datastore");
        checker.StopWork();
    }

    /// <summary>
    /// Apart from VMware(), so VMware.Vim is asked for only after PowerCliRoot is set.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void VMwareServer(string host)
    {
        // Passing false makes an ESXi server (API type HostAgent); the user and password match the
        // ones AddHost sends.
        var s = Server.Add(host, false, "root", "secret");
        // Memory is given in MB and shifted left by 20, so 65536 becomes 68719476736 bytes.
        var esx = s.AddHost("esx01.example.test", 65536);
        s.AddDatastore(esx, "datastore1", 512000, 301000);
        s.AddDatastore(esx, "datastore2", 1024000, 90000);
        // 86400 up-seconds powers the VM on with a boot time one day before now; "db" below, with
        // null, stays off with its tools not running.
        var web = s.AddVM("web", 4096, 86400);
        s.AddNic(web, "Network adapter 1", "00:50:56:a1:00:01", "192.0.2.10", "fe80::250:56ff:fea1:1");
        s.AddNic(web, "Network adapter 2", "00:50:56:a1:00:02", "198.51.100.10");
        // Adds a descriptor file and a "-flat.vmdk" extent; 40960 MB gives CapacityInKB 41943040.
        s.AddDisk(web, "[datastore1] web/web.vmdk", 40960);
        s.AddDisk(web, "[datastore2] web/web_1.vmdk", 102400);
        var before = s.AddSnapshot(web, null, "before update", DateTime.UtcNow.AddDays(-30));
        // Passing before as the parent makes this a child of the root snapshot.
        s.AddSnapshot(web, before, "after update", DateTime.UtcNow.AddDays(-29));
        s.AddVM("db", 8192, null);
        // The name splits into group, name and unit; the first use of a combination registers a
        // new counter key, and the three values are stored oldest first.
        s.AddSamples(web, "cpu.usage.percent", "", 1250, 1830, 2210);
        s.AddSamples(web, "net.usage.kiloBytesPerSecond", "", 120, 340, 95);
        s.AddSamples(web, "mem.consumed.kiloBytes", "", 3100000, 3150000, 3120000);
        s.AddSamples(web, "mem.active.kiloBytes", "", 820000, 900000, 760000);
        s.AddSamples(esx, "cpu.usage.percent", "", 3400, 3600, 3500);
        s.AddSamples(esx, "mem.consumed.kiloBytes", "", 41000000, 41200000, 41100000);
        s.AddSamples(esx, "mem.active.kiloBytes", "", 12000000, 12500000, 12300000);
    }
}
