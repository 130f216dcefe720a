/*
 * Three shared static address and length values, with no logic connecting them.
 */
namespace PRIROLOR.Model
{
    class RomRead
    {
        public static uint StartAddress { get; set; }
        public static uint ReadLength { get; set; }
        public static uint EndAddress { get; set; }
        public RomRead()
        {

        }
    }
}
