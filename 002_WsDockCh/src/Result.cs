/*
 * Settable implementation of IResult that query classes fill in; Data holds whatever array the
 * query produced.
 */
using System.Runtime.InteropServices;
namespace WsDockCh
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("4C9EA692-A60E-4D5D-8E97-DD4F891B026F")]
    public class Result : IResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public string Query { get; set; }

        public System.Array Data { get; set; }

        public long ActualTimeTaken { get; set; }
    }
}
