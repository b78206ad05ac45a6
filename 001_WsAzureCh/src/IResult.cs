/*
 * Dual COM interface for the outcome of one query: success flag, error text, query, data and the
 * time it took.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true), Guid("7F6E5616-FB41-4DA5-B81E-19B3BF6CA653"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IResult
    {
        bool Success { get; }

        string ErrorMessage { get; }

        string Query { get; }

        /// <summary>
        /// Returned to COM callers as a SAFEARRAY.
        /// </summary>
        Array Data { [return: MarshalAs(UnmanagedType.SafeArray)] get; }

        long ActualTimeTaken { get; }
    }
}
