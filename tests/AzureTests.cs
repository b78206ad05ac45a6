/*
 * Drives the Azure checker against an in-memory cloud that the constructor rebuilds for each test:
 * one subscription, two VMs in separate resource groups, and two memory samples for one of them.
 * Each test uses the connection registered under "sub" and either lists VMs or runs a query
 * through Tests.Host.Run, then checks the result's Success, Query, Data and ErrorMessage. Dispose
 * calls StopWork after every test.
 */
using System;
using System.Linq;
using Microsoft.Azure;
using WsAzureCh;
using Xunit;

namespace Tests
{
    public class AzureTests : IDisposable
    {
        /// <summary>
        /// Typed dynamic, so every checker call binds at run time, and its return values need casts
        /// such as (Array), (string[]) and (double[]).
        /// </summary>
        private readonly dynamic checker = new WsAzureCh.WsAzureCh();

        public AzureTests()
        {
            Cloud.Clear();
            Cloud.AddSubscription("s1", "t1", "c1", "ann", "pw");
            var web = Cloud.AddVM("s1", "rg1", "web", "westeurope", "Standard_A1", "Succeeded",
                "Provisioning succeeded", "VM running");
            Cloud.AddVM("s1", "rg2", "db", "northeurope", "Standard_D2", "Succeeded",
                "Provisioning succeeded", "VM deallocated");
            // The two samples are 2 GiB from two minutes ago and 4 GiB from nine minutes ago.
            // RamUsageIsTheLatestPeakInMiB expects 2048, so the newer sample wins over the larger
            // one: 2147483648 / 1048576 = 2048.
            Cloud.AddMetric(web, @"\Memory\UsedMemory", DateTime.UtcNow.AddMinutes(-2), 2147483648d);
            Cloud.AddMetric(web, @"\Memory\UsedMemory", DateTime.UtcNow.AddMinutes(-9), 4294967296d);
            checker.AddHost(Props("pw"));
        }

        private static ConnectionProperties Props(string password, string name = "sub") => new ConnectionProperties
        {
            Name = name, TenantID = "t1", ClientID = "c1", SubscriptionID = "s1", Username = "ann", Password = password
        };

        public void Dispose() => checker.StopWork();

        [Fact]
        public void EnumVMsListsTheSubscriptionsVMs()
        {
            // The connection is asked for as "SUB" though it was registered as "sub", so names
            // match without regard to case. An unregistered name throws.
            var vms = ((Array)checker.EnumVMs("SUB", 30)).Cast<VMEntry>().ToArray();
            Assert.Equal(new[] { @"rg1\web|Succeeded|westeurope|Standard_A1", @"rg2\db|Succeeded|northeurope|Standard_D2" },
                vms.Select(v => $"{v.Name}|{v.ProvisioningState}|{v.Location}|{v.MachineSize}"));
            var ex = Assert.Throws<InvalidOperationException>(() => checker.EnumVMs("other", 30));
            Assert.Equal("No connection for other found", ex.Message);
        }

        [Fact]
        public void StatusGivesDisplayStatusesAndChecksTheName()
        {
            // The query name comes back lowercased in r.Query. The VM name needs its resource
            // group prefix: a bare name fails the pattern check, and a wrong group finds nothing.
            var r = Tests.Host.Run(checker, "sub", @"rg2\db", "Status");
            Assert.True(r.Success);
            Assert.Equal("status", r.Query);
            Assert.Equal(new[] { "Provisioning succeeded", "VM deallocated" }, (string[])r.Data);

            r = Tests.Host.Run(checker, "sub", "db", "status");
            Assert.False(r.Success);
            Assert.Equal(@"VM name should have <Resource Group>\<VM Name> pattern.", r.ErrorMessage);

            r = Tests.Host.Run(checker, "sub", @"rg1\db", "status");
            Assert.False(r.Success);
            Assert.Contains("was not found", (string)r.ErrorMessage);
        }

        [Fact]
        public void RamUsageIsTheLatestPeakInMiB()
        {
            var r = Tests.Host.Run(checker, "sub", @"rg1\web", "RAMUsage");
            Assert.True(r.Success);
            Assert.Equal(new[] { 2048d }, (double[])r.Data);

            // No metric values, and a value without a maximum, both give 0.
            Assert.Equal(new[] { 0d }, (double[])Tests.Host.Run(checker, "sub", @"rg2\db", "ramusage").Data);
            Cloud.AddMetric(Cloud.AddVM("s1", "rg3", "app", "westus", "A0", "Succeeded"),
                @"\Memory\UsedMemory", DateTime.UtcNow, null);
            Assert.Equal(new[] { 0d }, (double[])Tests.Host.Run(checker, "sub", @"rg3\app", "ramusage").Data);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // Adds a second connection, named "bad", with a wrong password. EnumVMs lets the
            // cloud's exception escape, while a query reports the same failure as an unsuccessful
            // result.
            checker.AddHost(Props("bad", "bad"));
            Assert.Throws<CloudException>(() => checker.EnumVMs("bad", 30));
            var r = Tests.Host.Run(checker, "bad", @"rg1\web", "status");
            Assert.False(r.Success);
            Assert.Contains("invalid username or password", (string)r.ErrorMessage);
        }

        [Fact]
        public void ResultsAreKeptCountedAndCleared()
        {
            var r = Tests.Host.Run(checker, "sub", @"rg1\web", "Nonsense");
            Assert.False(r.Success);
            Assert.Equal("Unknown query", r.ErrorMessage);
            r = Tests.Host.Run(checker, "nohost", @"rg1\web", "status");
            Assert.Equal("No connection for nohost found", r.ErrorMessage);
            // Both failures were stored as results: the unknown query and the unknown connection
            // each count.
            Assert.Equal(2, checker.GetResultsCount());
            checker.ClearResults();
            Assert.Equal(0, checker.GetResultsCount());
            checker.StopWork();
            // After StopWork, posting a query throws instead of producing a failed result.
            Assert.Throws<InvalidOperationException>(() => checker.PostQuery("sub", @"rg1\web", "status", 30));
        }
    }
}
