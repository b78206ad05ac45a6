/*
 * Dual COM interface carrying the settings for one Azure connection: a name, the tenant, client
 * and subscription IDs, and a username and password, all readable and writable.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("6E16A369-6AB2-47CA-B0C8-520321B7BE2A"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IConnectionProperties
    {
        string Name { get; set; }

        string TenantID { get; set; }

        string ClientID { get; set; }

        string SubscriptionID { get; set; }

        string Username { get; set; }

        string Password { get; set; }
    }
}
