/*
 * A settable bag that the COM client fills in. AzureWorker files it under Name, and
 * AzureConnection signs in with TenantID, ClientID, Username and Password and builds its
 * credentials for SubscriptionID.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM-visible credentials for one subscription, handed to AddHost.
    /// </summary>
    [Guid("78851B37-B565-45CF-87B8-02ECE3BF07F0"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class ConnectionProperties : IConnectionProperties
    {
        public string Name { get; set; }

        public string TenantID { get; set; }

        public string ClientID { get; set; }

        public string SubscriptionID { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
