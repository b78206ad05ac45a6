/*
 * COM-visible class pairing an operation label with a speed; COM clients reach it only through
 * IBlockIOStats, since no class interface is generated.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("85EB20E8-CF5E-4779-BE34-6C1FB651C11E"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class BlockIOStats : IBlockIOStats
    {
        public string Op { get; set; }

        public double Speed { get; set; }
    }
}
