/*
 * Converts between byte arrays and hex strings of two characters per byte.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace EvveLio.Utilities
{
    [ComVisible(false)]
    public static class Hex
    {
        /// <summary>
        /// Reads pairs of hex digits in either case, so "0aFF" gives {0x0A, 0xFF}. An odd final
        /// character is ignored, and a non-hex pair throws FormatException.
        /// </summary>
        public static byte[] toBytes(string hex)
        {
            int sLength = hex.Length / 2;
            byte[] bytes = new byte[sLength];

            for (int i = 0; i < sLength; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Writes uppercase digits, so {10, 255} gives "0AFF". This differs from the lowercase
        /// output of Hash.MD5.
        /// </summary>
        public static string toString(byte[] bytes_Input)
        {
            StringBuilder st_StringBuilder = new StringBuilder(bytes_Input.Length * 2);

            foreach (byte bVar in bytes_Input)
            {
                st_StringBuilder.Append(bVar.ToString("X02"));
            }

            return st_StringBuilder.ToString();
        }
    }
}
