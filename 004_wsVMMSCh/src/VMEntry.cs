/*
 * COM-visible plain data record for one VM, holding its name, GUID text and state as both a number
 * and text.
 */
using System;
using System.Runtime.InteropServices;

namespace wsVMMSCh
{
    [Guid("1E8375B8-ECB3-4FD7-8363-129D4CA3F461")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class VMEntry : IVMEntry
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public int State { get; set; }
        public string StateString { get; set; }
    }
}
