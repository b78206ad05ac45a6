// Stands in for the Docker Engine's HTTP API (only what WsDockCh calls): containers listed,
// inspected and sampled from a JSON file named at start.
// Usage: DockerEngine <containers.json> [--address IP (else localhost)] [--user U --password P]
//        [--cert server.pem --key server.key --ca ca.pem]   (HTTPS on 2376, client certificate from the CA)
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;

string Arg(string name) { var i = Array.IndexOf(args, name); return i < 0 ? null : args[i + 1]; }
var containers = JsonSerializer.Deserialize<Container[]>(File.ReadAllText(args[0]));
var start = DateTime.UtcNow;
var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
builder.WebHost.ConfigureKestrel(k =>
{
    Action<int, Action<ListenOptions>> listen = Arg("--address") is string a
        ? (port, o) => k.Listen(IPAddress.Parse(a), port, o) : k.ListenLocalhost;
    listen(2375, o => { });
    if (Arg("--cert") is string cert)
    {
        var ca = X509CertificateLoader.LoadCertificateFromFile(Arg("--ca"));
        listen(2376, o => o.UseHttps(new HttpsConnectionAdapterOptions
        {
            ServerCertificate = X509Certificate2.CreateFromPemFile(cert, Arg("--key")),
            ClientCertificateMode = ClientCertificateMode.RequireCertificate,
            ClientCertificateValidation = (c, _, _) =>
            {
                using var chain = new X509Chain();
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(ca);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(c);
            }
        }));
    }
});
var app = builder.Build();
if (Arg("--user") is string user)
{
    var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + Arg("--password")));
    app.Use(async (context, next) =>
    {
        if (context.Request.Headers.Authorization == expected)
            await next();
        else
            await Results.Json(new { message = "Unauthorized" }, statusCode: 401).ExecuteAsync(context);
    });
}

IResult Find(string id, Func<Container, object> answer) =>
    containers.FirstOrDefault(c => c.Id.StartsWith(id) || c.Name == id) is Container c
        ? Results.Json(answer(c)) : Results.Json(new { message = "No such container: " + id }, statusCode: 404);

// Real Docker lists only running containers unless all=true is passed; this stub returns every
// container in the file, whatever its State.
app.MapGet("/containers/json", () => containers.Select(c => new { c.Id, Names = new[] { "/" + c.Name }, c.Image, c.Command }));
app.MapGet("/containers/{id}/json", (string id) => Find(id, c => new { State = new { Status = c.State } }));
// Real Docker streams stats unless stream=false is passed; this stub answers with one object. Its
// byte counters grow linearly: a rate of 100 per second, read 30 s after start, reports 3000.
app.MapGet("/containers/{id}/stats", (string id) => Find(id, c =>
{
    var now = DateTime.UtcNow;
    var seconds = (now - start).TotalSeconds;
    return new
    {
        read = now,
        memory_stats = new { usage = c.MemoryUsage, limit = c.MemoryLimit },
        networks = c.Networks.ToDictionary(n => n.Key, n => new { rx_bytes = (long)(n.Value.RxRate * seconds), tx_bytes = (long)(n.Value.TxRate * seconds) })
    };
}));
app.Run();

/// <summary>A container of the file; rates are bytes per second.</summary>
record Container(string Id, string Name, string Image, string Command, string State, long MemoryUsage, long MemoryLimit, Dictionary<string, Rates> Networks);
record Rates(double RxRate, double TxRate);
