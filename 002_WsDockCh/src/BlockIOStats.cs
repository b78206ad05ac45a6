/*
 * COM-visible data object holding one block device's major and minor numbers, operation name and
 * speed, read through IBlockIOStats.
 */
using System.Runtime.InteropServices;

namespace WsDockCh
{
    [ComVisible(true)]
    [Guid("04005016-CCD4-4E20-B1E9-6D4A190EA156")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BlockIOStats : IBlockIOStats
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public string Op { get; set; }

        public double Speed { get; set; }
    }
}
