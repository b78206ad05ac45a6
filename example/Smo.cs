using Microsoft.SqlServer.Management.Smo;
using SmoStandIn;

static partial class Program
{
    static void Smo(string host, string[] rest)
    {
        // The stand-in's SQL Server instance: a SQL login and three databases.
        SqlInstances.Add(host).AddLogin("monitor", "secret").AddDatabase("Sales")
            .AddDatabase("Archive", DatabaseStatus.Offline | DatabaseStatus.AutoClosed)
            .AddDatabase("Upgrade", DatabaseStatus.Normal, DatabaseUserAccess.Single);

        void Check(string password, params string[] databases)
        {
            var checker = new WsSMOCh.WsSMOCh();
            checker.AddHost(new WsSMOCh.ConnectionProperties
            {
                Instance = host, WindowsAuth = false, Username = "monitor", Password = password
            });
            System.Console.WriteLine("SQL login monitor, password " + password);
            foreach (var db in databases)
                Query(checker, host, db, "Status");
            checker.StopWork();
        }

        // SMO has no enumeration: "Status" for each database set up, and a missing one.
        Check("secret", "Sales", "Archive", "Upgrade", "Missing");
        Check("wrong", "Sales");
    }
}
