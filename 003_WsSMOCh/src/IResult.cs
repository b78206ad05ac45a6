/*
 * A read-only COM view of a finished query: success flag, error text, database name, result text
 * and elapsed milliseconds.
 */
using System.Runtime.InteropServices;

namespace WsSMOCh
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [Guid("A7F90E3E-2183-4DA1-9F65-25481FA6E18D")]
    public interface IResult
    {
        bool Success { get; }

        string ErrorMessage { get; }

        string DBName { get; }

        string ResultString { get; }

        long ActualTimeTaken { get; }
    }
}
