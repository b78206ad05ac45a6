/*
 * Lists the authentication choices a connection may use.
 */
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [Guid("4AD658F6-921F-4F89-8D5C-B121EF0AAD0A")]
    [ComVisible(true)]
    public enum AuthType
    {
        No,
        Basic,
        TLS
    }
}
