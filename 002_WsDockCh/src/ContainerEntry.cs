/*
 * A COM-visible row that EnumContainers fills for each container: the first name with its leading
 * slash removed, plus ID, Image and Command as the engine reports them.
 */
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [Guid("F5D42F33-5EE0-4792-B366-F65E1D3AA0B3")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ContainerEntry : IContainerEntry
    {
        public string Name { get; set; }

        public string ID { get; set; }

        public string Image { get; set; }

        public string Command { get; set; }
    }
}
