using System.Collections.Generic;

namespace WsDockCh.Model
{
    /// <summary>
    /// GET /containers/{id}/json; only the state is read.
    /// </summary>
    public class ContainerInfo
    {
        public ContainerState State { get; set; }
    }

    public class ContainerState
    {
        public string Status { get; set; }
    }

    /// <summary>
    /// One element of GET /containers/json; Names start with "/".
    /// </summary>
    public class Container
    {
        public string Id { get; set; }

        public List<string> Names { get; set; }

        public string Image { get; set; }

        public string Command { get; set; }
    }
}
