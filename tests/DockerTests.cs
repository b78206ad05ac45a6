using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using WsDockCh;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the Docker Engine stand-in twice: on localhost (plain 2375 and HTTPS 2376 with a
    /// client certificate) and on 127.0.0.2 with Basic credentials.
    /// </summary>
    public class DockerEngineFixture : IDisposable
    {
        public readonly string Certs = Path.Combine(Path.GetTempPath(), "DockerEngineTests");
        private readonly Process[] servers;

        public DockerEngineFixture()
        {
            // Walks up from the test binary's folder until it reaches the folder that holds
            // stubs/DockerEngine, whose built DLL is started below.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "DockerEngine"))) root = Path.GetDirectoryName(root);
            Directory.CreateDirectory(Certs);
            // Certificates are made only when client.pfx is missing, so later runs reuse the ones
            // in the temp folder. Delete that folder to get new ones.
            if (!File.Exists(Path.Combine(Certs, "client.pfx")))
            {
                // A fresh name: Mono's store files a CA by its name's hash, and cert-sync drops the old one.
                Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -subj /CN=TestCA{DateTime.Now.Ticks} -days 3650");
                // The server and client certificates are both signed by the CA and name localhost.
                // The TLS connection must therefore use that host name, as the constructor does.
                foreach (var name in new[] { "server", "client" })
                    Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -keyout {name}.key -out {name}.pem -subj /CN=localhost -addext subjectAltName=DNS:localhost -CA ca.pem -CAkey ca.key -days 3650");
                // Packs the client key and certificate into client.pfx with an empty password and
                // SHA1/3DES protection. This is the file the TLS connection is given.
                Run("openssl", "pkcs12 -export -in client.pem -inkey client.key -out client.pfx -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            }
            // Runs on every start, so the CA enters the user's trust store even when the
            // certificates were reused.
            Run("cert-sync", "--user ca.pem");
            // web uses 536870912 of 2147483648 bytes, which the Ram test expects as 512 MiB, 2048
            // MiB and 25 percent. Its eth0 rates of 20480 and 10240 bytes per second become 20 and
            // 10 KiB/s.
            File.WriteAllText(Path.Combine(Certs, "containers.json"), @"[
{""Id"":""4f1c2a9e"",""Name"":""web"",""Image"":""nginx:1"",""Command"":""nginx"",""State"":""running"",""MemoryUsage"":536870912,""MemoryLimit"":2147483648,""Networks"":{""eth0"":{""RxRate"":20480,""TxRate"":10240}}},
{""Id"":""9a8b7c6d"",""Name"":""db"",""Image"":""postgres:16"",""Command"":""postgres"",""State"":""exited"",""MemoryUsage"":0,""MemoryLimit"":0,""Networks"":{}}]");
            var dll = Path.Combine(root, "stubs/DockerEngine/bin/Debug/net10.0/DockerEngine.dll");
            servers = new[]
            {
                Run("dotnet", $"{dll} containers.json --cert server.pem --key server.key --ca ca.pem", false),
                Run("dotnet", $"{dll} containers.json --address 127.0.0.2 --user admin --password secret", false)
            };
            // Tries each endpoint every 200 ms. The exception filter swallows a failed connect
            // only until 30 s have passed; after that the exception escapes and the fixture fails.
            foreach (var (host, port) in new[] { ("127.0.0.1", 2375), ("127.0.0.1", 2376), ("127.0.0.2", 2375) })
                for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
                    try { new TcpClient(host, port).Close(); break; }
                    catch when (DateTime.UtcNow < until) { }
        }

        /// <summary>
        /// With wait, stderr is read to its end before WaitForExit so the child cannot block on a
        /// full error pipe. Without wait, nothing is redirected and the still-running process is
        /// returned.
        /// </summary>
        private Process Run(string file, string arguments, bool wait = true)
        {
            var process = Process.Start(new ProcessStartInfo(file, arguments)
                { WorkingDirectory = Certs, UseShellExecute = false, RedirectStandardOutput = wait, RedirectStandardError = wait });
            if (wait)
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
            return process;
        }

        public void Dispose()
        {
            // The servers were started without waiting, so they run until killed here.
            foreach (var server in servers) server.Kill();
        }
    }

    public class DockerTests : IClassFixture<DockerEngineFixture>
    {
        private readonly dynamic checker = new WsDockCh.WsDockCh();

        /// <summary>
        /// Runs for every test, because xUnit makes a new instance each time, while the fixture and
        /// its servers are shared.
        /// </summary>
        public DockerTests(DockerEngineFixture fixture)
        {
            checker.AddHost(new ConnectionProperties { MachineName = "127.0.0.1" });
            checker.AddHost(new ConnectionProperties { MachineName = "127.0.0.2", AuthType = (int)AuthType.Basic, UserName = "admin", Password = "secret" });
            checker.AddHost(new ConnectionProperties { MachineName = "localhost", AuthType = (int)AuthType.TLS, CertificateFile = Path.Combine(fixture.Certs, "client.pfx") });
        }

        [Fact]
        public void EnumeratesContainersWithEachAuthType()
        {
            foreach (var host in new[] { "127.0.0.1", "127.0.0.2", "localhost" })
            {
                var entries = ((Array)checker.EnumContainers(host, 10)).Cast<IContainerEntry>().ToList();
                Assert.Equal("web 4f1c2a9e nginx:1 nginx, db 9a8b7c6d postgres:16 postgres",
                    string.Join(", ", entries.Select(e => $"{e.Name} {e.ID} {e.Image} {e.Command}")));
            }
            checker.AddHost(new ConnectionProperties { MachineName = "127.0.0.2", AuthType = (int)AuthType.Basic, UserName = "admin", Password = "wrong" });
            Exception error = Assert.ThrowsAny<Exception>(() => checker.EnumContainers("127.0.0.2", 10));
            Assert.Contains("Unauthorized", error.Message);
        }

        [Fact]
        public void Status()
        {
            var result = Host.Run(checker, "127.0.0.1", "db", "Status");
            Assert.True(result.Success, (string)result.ErrorMessage);
            Assert.Equal(new[] { "exited" }, result.Data);
            result = Host.Run(checker, "127.0.0.1", "nosuch", "Status");
            Assert.False(result.Success);
            Assert.Contains("No such container: nosuch", (string)result.ErrorMessage);
        }

        [Fact]
        public void Ram()
        {
            Assert.Equal(new long[] { 2048 }, Host.Run(checker, "localhost", "web", "RAM").Data);
            Assert.Equal(new long[] { 512 }, Host.Run(checker, "localhost", "web", "RAMUsage").Data);
            Assert.Equal(new double[] { 25 }, Host.Run(checker, "localhost", "web", "RAMPercentage").Data);
            var result = Host.Run(checker, "localhost", "nosuch", "RAM");
            Assert.False(result.Success);
            Assert.Contains("No such container: nosuch", (string)result.ErrorMessage);
        }

        [Fact]
        public void NetworkSpeedsInKiBPerSecond()
        {
            var result = Host.Run(checker, "127.0.0.2", "web", "Network");
            Assert.True(result.Success, (string)result.ErrorMessage);
            var eth0 = Assert.Single((NetworkStats[])result.Data);
            Assert.Equal("eth0", eth0.Name);
            Assert.InRange(eth0.RxSpeed, 19.9, 20.1);
            Assert.InRange(eth0.TxSpeed, 9.9, 10.1);
        }

        [Fact]
        public void ResultsAndFailures()
        {
            Assert.Equal("Unknown query", Host.Run(checker, "127.0.0.1", "web", "Nonsense").ErrorMessage);
            Assert.Equal("No connection for other found", Host.Run(checker, "other", "web", "Status").ErrorMessage);
            // A timeout of 0 makes even a valid query fail as timed out. With it, three failures
            // are stored and counted.
            Assert.Equal("Query timeouted", Host.Run(checker, "127.0.0.1", "web", "network", 0).ErrorMessage);
            Assert.Equal(3, checker.GetResultsCount());
            checker.ClearResults();
            Assert.Equal(0, checker.GetResultsCount());
            checker.StopWork();
            Assert.ThrowsAny<InvalidOperationException>(() => checker.PostQuery("127.0.0.1", "web", "Status", 10));
        }
    }
}
