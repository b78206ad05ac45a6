using System;
using WsDockCh;

static partial class Program
{
    /// <summary>
    /// docker HOST [CONTAINER [USER PASSWORD | CLIENT.pfx]]: AuthType Basic with a user, TLS with a
    /// certificate, else No; the stand-in server (stubs/DockerEngine) must be running.
    /// </summary>
    static void Docker(string host, string[] rest)
    {
        var properties = new ConnectionProperties { MachineName = host };
        if (rest.Length > 2)
        {
            properties.AuthType = (int)AuthType.Basic;
            properties.UserName = rest[1];
            properties.Password = rest[2];
        }
        else if (rest.Length > 1)
        {
            properties.AuthType = (int)AuthType.TLS;
            properties.CertificateFile = rest[1];
        }
        dynamic checker = new WsDockCh.WsDockCh();
        try
        {
            checker.AddHost(properties);
            Array containers = checker.EnumContainers(host, 30);
            Print("containers", containers, "");
            var item = rest.Length > 0 ? rest[0] : ((IContainerEntry)containers.GetValue(0)).Name;
            Query(checker, host, item, "Status", "RAM", "RAMUsage", "RAMPercentage", "Network");
        }
        catch (Exception e)
        {
            Console.WriteLine("Failed: " + e.Message);
        }
        checker.StopWork();
    }
}
