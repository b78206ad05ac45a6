/*
 * Dual COM interface giving read-only access to an operation label and a speed value; the
 * implementing class adds the setters.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("E6B34727-6750-4DDB-8F19-CBDBF5190EC5"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBlockIOStats
    {
        string Op { get; }

        double Speed { get; }
    }
}
