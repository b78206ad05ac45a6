/*
 * Read-only dual COM interface describing one container by its name, ID, image and command.
 */
using System.Runtime.InteropServices;
namespace WsDockCh
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [Guid("AA155EA1-AFED-4B71-BE2F-FD7F4421BE6B")]
    public interface IContainerEntry
    {
        string Name { get; }

        string ID { get; }

        string Image { get; }

        string Command { get; }
    }
}
