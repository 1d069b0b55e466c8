/*
 * Unmasks a short byte table once in the static constructor, XOR-ing each byte with its position
 * and with 170. It then serves four strings read from that table as UTF-8, each decoded on first
 * request and kept in a matching cache slot.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace MaskUtils
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class MaskStrings
    {
        internal static byte[] data;
        internal static string[] cache;

        private static string Decode(int index, int offset, int length)
        {
            string text = Encoding.UTF8.GetString(data, offset, length);
            cache[index] = text;
            return text;
        }

        /// <summary>
        /// The four offset and length pairs cover bytes 0 to 28 back to back, matching the table's
        /// 29 entries.
        /// </summary>
        public static string RootElement() => cache[0] ?? Decode(0, 0, 16);

        public static string AlphaDeltaName() => cache[1] ?? Decode(1, 16, 5);

        public static string XDeltaName() => cache[2] ?? Decode(2, 21, 1);

        public static string AzElName() => cache[3] ?? Decode(3, 22, 7);

        static MaskStrings()
        {
            cache = new string[4];
            data = new byte[]{
                217, 202, 220, 204, 194, 195, 197, 217, 199, 252, 211, 216, 213, 211, 193, 200, 
                219, 215, 200, 209, 223, 231, 221, 199, 219, 222, 197, 197, 222
            };
            for (int i = 0; i < data.Length; i++) data[i] = (byte)(data[i] ^ i ^ 170);
        }
    }
}
