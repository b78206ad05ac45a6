/*
 * Seeds Cloud with two VMs in different resource groups and regions, one running and one
 * deallocated, plus a metric sample on the running one, then registers a host whose tenant, client
 * and subscription IDs match the seeded subscription before enumerating and querying.
 */
using System;
using Microsoft.Azure;

static partial class Program
{
    /// <summary>
    /// Fills the Azure stand-in with one subscription of two VMs, then enumerates and queries one.
    /// rest: [VM name, password] (defaults rg1\web and the right password).
    /// </summary>
    static void Azure(string host, string[] rest)
    {
        Cloud.Clear();
        Cloud.AddSubscription("sub-1", "tenant-1", "client-1", "ops@example.org", "secret");
        var web = Cloud.AddVM("sub-1", "rg1", "web", "westeurope", "Standard_A1", "Succeeded",
            "Provisioning succeeded", "VM running");
        Cloud.AddVM("sub-1", "rg2", "db", "northeurope", "Standard_D2", "Succeeded",
            "Provisioning succeeded", "VM deallocated");
        // The sample is stamped a minute back, within the recent window a usage query reads.
        Cloud.AddMetric(web, @"\Memory\UsedMemory", DateTime.UtcNow.AddMinutes(-1), 1610612736d);

        dynamic checker = new WsAzureCh.WsAzureCh();
        checker.AddHost(new WsAzureCh.ConnectionProperties
        {
            Name = host, TenantID = "tenant-1", ClientID = "client-1", SubscriptionID = "sub-1",
            Username = "ops@example.org", Password = rest.Length > 1 ? rest[1] : "secret"
        });
        // EnumVMs failing is only reported, so the queries below still run.
        try
        {
            // The object cast turns the dynamic result into a plain argument, so Print binds at
            // compile time.
            Print("VMs of " + host, (object)checker.EnumVMs(host, 30), "");
        }
        catch (Exception ex)
        {
            Console.WriteLine("EnumVMs failed: " + ex.Message);
        }
        Query(checker, host, rest.Length > 0 ? rest[0] : @"rg1\web", "Status", "RAMUsage");
        checker.StopWork();
    }
}
