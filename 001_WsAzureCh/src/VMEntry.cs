/*
 * COM-visible data holder for one virtual machine. .NET code can set its properties, but COM sees
 * only the read-only IVMEntry interface, because no class interface is generated.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [
        ClassInterface(ClassInterfaceType.None),
        ComVisible(true),
        Guid("98206DC2-981C-485C-83AC-D54CB5124FC2")
    ]
    public class VMEntry : IVMEntry
    {
        public string Name { get; set; }

        public string ProvisioningState { get; set; }

        public string Location { get; set; }

        public string MachineSize { get; set; }
    }
}
