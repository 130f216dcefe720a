/*
 * Checks whether a string parses as an unsigned integer of a given byte width by using the
 * matching TryParse for 1, 2, 4 or 8 bytes, so the input must fit that width's range.
 */
namespace PRIROLOR.Model
{
    internal class Validator
    {
        /// <summary>
        /// The type argument is a width in bytes: "300" passes with width 2 but fails with width 1,
        /// because it exceeds the byte maximum of 255.
        /// </summary>
        public static bool IsUnsignedInteger(string input, int type)
        {
            bool result = false;
            switch (type)
            {
                case 1:
                    byte temp1;
                    if (byte.TryParse(input, out temp1)) result = true;
                    break;

                case 2:
                    ushort temp2;
                    if (ushort.TryParse(input, out temp2)) result = true;
                    break;

                case 3:
                    break;

                case 4:
                    uint temp4;
                    if (uint.TryParse(input, out temp4)) result = true;
                    break;

                case 8:
                    ulong temp8;
                    if (ulong.TryParse(input, out temp8)) result = true;
                    break;

                // Any width not handled above leaves result false.
                default:
                    break;
            }

            return result;
        }
    }
}
