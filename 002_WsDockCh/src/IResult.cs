/*
 * Dual COM interface for a query outcome; Data is marshalled as a SAFEARRAY so that COM clients
 * can iterate over it.
 */
using System;
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [Guid("6B41699F-5230-4A5D-933F-77E51A25A146")]
    public interface IResult
    {
        bool Success { get; }

        string ErrorMessage { get; }

        string Query { get; }

        Array Data
        {
            [return: MarshalAs(UnmanagedType.SafeArray)]
            get;
        }

        long ActualTimeTaken { get; }
    }
}
