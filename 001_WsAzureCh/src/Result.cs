/*
 * Mutable COM-visible implementation of IResult; query code such as StatusParamQuery sets Success,
 * ErrorMessage and Data directly on it.
 */
namespace WsAzureCh
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("861A263F-AE5C-46EB-A47F-F44C05D4BF11"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class Result : IResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public string Query { get; set; }

        public Array Data { get; set; }

        public long ActualTimeTaken { get; set; }
    }
}
