/*
 * Talks to one Docker Engine over its REST API. Each call builds a new RestClient from the stored
 * properties. Get sends a single GET, fills in the optional id segment and turns any unsuccessful
 * response into an exception. The stats-based queries reach the engine through GetStats, and the
 * COM listing goes through EnumContainers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using RestSharp;
using RestSharp.Authenticators;
using WsDockCh.Model;
using WsDockCh.ParamQueries;

namespace WsDockCh
{
    /// <summary>
    /// One Docker Engine: its REST client and the queries it answers, keyed by lower-cased Name.
    /// </summary>
    internal class DockerConnection
    {
        private readonly ConnectionProperties properties;

        public Dictionary<string, IParamQuery> Queries { get; }

        public DockerConnection(ConnectionProperties properties)
        {
            this.properties = properties;
            Queries = new IParamQuery[]
            {
                new StatusParamQuery(this), new RamQuery(this), new RamUsageQuery(this),
                new RamPercentageQuery(this), new NetworkQuery(this)
            }.ToDictionary(q => q.Name.ToLowerInvariant());
        }

        public IRestClient GetClient()
        {
            // Plain HTTP on 2375 for No and Basic, HTTPS with a client certificate on 2376 for TLS.
            var tls = (AuthType)properties.AuthType == AuthType.TLS;
            var client = new RestClient($"{(tls ? "https" : "http")}://{properties.MachineName}:{(tls ? 2376 : 2375)}");
            if ((AuthType)properties.AuthType == AuthType.Basic)
                client.Authenticator = new HttpBasicAuthenticator(properties.UserName, properties.Password);
            if (tls)
                client.ClientCertificates = new X509CertificateCollection { new X509Certificate2(properties.CertificateFile) };
            return client;
        }

        public Stats GetStats(string containerName)
        {
            // stream=false asks for one sample instead of a stream. The container name fills the
            // {id} segment.
            return Get<Stats>("/containers/{id}/stats?stream=false", containerName, 0);
        }

        public Array EnumContainers(int timeout)
        {
            // timeout is in seconds and is turned into milliseconds for the request. all=1
            // includes stopped containers. An empty Names list leaves Name null.
            return Get<List<Container>>("/containers/json?all=1", null, timeout * 1000)
                .Select(c => new ContainerEntry { Name = c.Names.FirstOrDefault()?.TrimStart('/'), ID = c.Id, Image = c.Image, Command = c.Command })
                .ToArray();
        }

        /// <summary>
        /// Throws with the HTTP status and body, or the client's error, when the call fails.
        /// </summary>
        private T Get<T>(string resource, string id, int timeout) where T : new()
        {
            var request = new RestRequest(resource) { Timeout = timeout };
            // A null id leaves the path as written, which EnumContainers relies on because its
            // path has no segment.
            if (id != null)
                request.AddUrlSegment("id", id);
            var response = GetClient().Execute<T>(request);
            if (!response.IsSuccessful)
                throw new Exception(response.ResponseStatus == ResponseStatus.Completed
                    ? $"{response.StatusDescription}. {response.Content}" : response.ErrorMessage);
            // Data is the body deserialized into T, so T needs a public parameterless constructor.
            return response.Data;
        }
    }
}
