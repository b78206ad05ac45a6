/*
 * Fetches a container's details from the Docker Engine API and returns its state string as
 * one-element result data; if the HTTP request fails, it sets Success to false and fills in an
 * error message instead.
 */
using RestSharp;
using WsDockCh.Model;

namespace WsDockCh.ParamQueries
{
    internal class StatusParamQuery : ParamQueryBase
    {
        private static readonly string name = "Status";

        public StatusParamQuery(DockerConnection connection) : base(connection)
        {
        }

        public override string Name
        {
            get { return name; }
        }

        protected override void PerformQuery(string containerName, Result result)
        {
            var client = connection.GetClient();
            var request = new RestRequest("/containers/{id}/json");
            // The container name fills the {id} segment of the request path.
            request.AddUrlSegment("id", containerName);
            var response = client.Execute<ContainerInfo>(request);
            // An HTTP error (such as 404 for an unknown container) fails too; the Docker status
            // string is read only when the request succeeded.
            if (!response.IsSuccessful)
            {
                result.Success = false;
                // Error text uses the HTTP status description first, with any response body
                // appended, then the transport error message, then a fixed fallback; a status
                // description of Not Found with a body gives "Not Found. " followed by that body.
                if (!string.IsNullOrWhiteSpace(response.StatusDescription))
                    result.ErrorMessage = $"{response.StatusDescription}. {(string.IsNullOrEmpty(response.Content) ? "" : response.Content)}";
                else if (!string.IsNullOrWhiteSpace(response.ErrorMessage))
                    result.ErrorMessage = response.ErrorMessage;
                else
                    result.ErrorMessage = "Unknown error.";
            }
            else
            {
                result.Data = new[] {response.Data.State.Status};
            }
        }
    }
}
