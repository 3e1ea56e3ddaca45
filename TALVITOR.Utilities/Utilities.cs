/*
 * Collects static helpers for low-level data handling: raw UTF-16 string copies, zero-terminated
 * ANSI decoding, hex formatting and parsing, byte-order reversal per word, and case-insensitive
 * enum lookup. The hex parsers share _ParseHexString, which appends into a caller-supplied list so
 * that several strings can be joined into one array. Invalid hex or lengths throw
 * AssertionViolated through Assert, while the enum helpers throw ArgumentException.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;


namespace TALVITOR.Utilities
{
    /// <summary>
    /// This class aggregates extension methods usefull to handle low level
    /// operations on bytes, chars and strings
    /// </summary>
    public static class Utilities
    {
        #region Public methods
        /// <summary>
        /// Copies each char's two bytes in memory order with no encoding applied, so "A" becomes
        /// 0x41 0x00 on a little-endian machine.
        /// </summary>
        public static byte[] GetRawBytes(String str)
        {
            byte[] buffer = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, buffer, 0, buffer.Length);
            return buffer;
        }

        public static String GetRawString(byte[] bytes)
        {
            // Inverse of GetRawBytes. An odd trailing byte is dropped.
            char[] chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, chars.Length * sizeof(char));
            return new String(chars);
        }

        /// <summary>
        /// Converts a Byte[] containing an ANSI string into System.String
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static String GetAnsiString(byte[] data, int index, int length)
        {
            StringBuilder str = new StringBuilder();
            Char theChar;

            // Decodes with Encoding.Default, so the result depends on the platform's default
            // encoding.
            string strData = Encoding.Default.GetString(data, index, length);

            for (int i = 0; i < strData.Length; i++)
            {
                theChar = strData[i];

                // Discard null-terminator and everything after
                if (theChar == 0)
                    break;

                str.Append(theChar);
            }

            return str.ToString();
        }

        public static String ByteArrayToHexString(byte[] bArray, String seperator, int blockLength = 1)
        {
            return Utilities.ByteArrayToHexString(bArray, 0, bArray.Length, seperator, blockLength);
        }

        public static String ByteArrayToHexString(byte[] bArray, int offset, int length, String seperator, int blockLength = 1)
        {
            StringBuilder str = new StringBuilder();

            for (int i = offset; i < offset + length; i++)
            {
                byte b = bArray[i];
                // {0:X} gives one digit for values under 16, so PadLeft restores two; 0x0A becomes
                // "0A".
                str.Append(string.Format("{0:X}", b).PadLeft(2, '0'));

                // The separator follows every blockLength bytes from offset, including after the
                // last one. For example, blockLength 2 on 4 bytes with "-" gives "0102-0304-".
                if (blockLength > 0 && (i - offset + 1) % blockLength == 0)
                {
                    str.Append(seperator);
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Packs pairs of hex digits into bytes. The first digit is ORed in and shifted left by
        /// four; the second is ORed into the low half, and the byte is appended. Characters below
        /// '0', such as spaces, are skipped, so "0a 1F" yields 0x0A, 0x1F. blockLength alternates
        /// between 4 and 0 to mark which digit is expected next.
        /// </summary>
        private static void _ParseHexString(string hexData_, List<byte> parsedBytes_)
        {
            /// block of 4 positions to left shift
            int blockLength = 4;

            byte b = 0;

            char[] strData = hexData_.ToLower().ToCharArray();

            for (int i = 0; i < strData.Length; i++)
            {
                char c = strData[i];
                byte val = 0;

                // space ?
                if (c < '0')
                {
                    continue;
                }

                // Letters are already lower-case, so 'F' passes; punctuation between '9' and 'a'
                // and letters past 'f' throw.
                Assert.IsTrue(c <= '9' || (c >= 'a' && c <= 'f'), "invalid hex character '{0}'", c);

                // [0..9]
                val = (byte)(c - '0');

                // [a..f]
                if (c >= 'a')
                {
                    val = (byte)(c - 'a' + 10);
                }

                b |= val;

                if (blockLength > 0)
                {
                    b <<= blockLength;
                    blockLength = 0;
                    continue;
                }

                parsedBytes_.Add(b);

                blockLength = 4;
                b = 0;

            }

            // An odd number of digits, as in "abc", leaves blockLength at 0 and throws; bytes
            // parsed before that stay in the list.
            Assert.IsTrue(blockLength == 4, "invalid text length");
        }

        public static byte[] ParseHexString(string hexString)
        {
            List<byte> parsedBytes = new List<byte>();

            _ParseHexString(hexString, parsedBytes);

            return parsedBytes.ToArray();
        }

        /// <summary>
        /// Each string is parsed on its own, so a byte cannot span two strings and every string
        /// must hold an even number of digits.
        /// </summary>
        public static byte[] ParseHexString(string[] hexString)
        {
            List<byte> parsedBytes = new List<byte>();

            foreach (var str in hexString)
            {
                _ParseHexString(str, parsedBytes);
            }

            return parsedBytes.ToArray();
        }

        public static Int16 HexStringToInt16(string s)
        {
            // AllowHexSpecifier takes plain digits with no 0x prefix, and the bits are read as
            // two's complement, so "FFFF" parses as -1.
            return Int16.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        public static Int32 HexStringToInt32(string s)
        {
            return Int32.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        public static byte HexStringToByte(string s)
        {
            Assert.IsTrue(s.Length == 2, "A two digit string is expected");
            return Byte.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier);
        }


        /// <summary>
        /// Returns the transmission endianess of the supplied byte array
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dataWidth"></param>
        /// <returns></returns>
        public static byte[] EndianessSwap(byte[] source, int dataWidth)
        {
            // dataWidth must divide the length evenly; a width of 0 throws DivideByZeroException
            // here.
            Assert.IsTrue(source.Length % dataWidth == 0, "Invalid source length");

            var trans = new byte[source.Length];

            for (int i = 0; i < source.Length; i += dataWidth)
            {
                for (int j = 0; j < dataWidth; j++)
                {
                    // Reverses the bytes within each word; width 2 turns 01 02 03 04 into 02 01 04
                    // 03.
                    trans[i + dataWidth - 1 - j] = source[i + j];
                }
            }

            return trans;
        }

        public static T ParseEnum<T>(string value)
                            where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) throw new ArgumentException("T must be an enumerated type");

            foreach (T t in Enum.GetValues(typeof(T)))
            {
                // Names are compared case-insensitively after value is trimmed, so " red" matches
                // Red.
                if (t.ToString().ToLower().Equals(value.Trim().ToLower())) return t;
            }

            throw new ArgumentException("The specified parameter is not a member of the specified enumaration.", "value");
        }

        /// <summary>
        /// ORs together the values named in values, skipping null or empty names; for flags A=1 and
        /// B=4, the names "a" and "B" give 5. The result is a boxed int, not a T.
        /// </summary>
        public static object GetEnum<T>(params string[] values)
            where T : struct, IConvertible
        {
            int sum = 0;

            foreach (var v in values)
            {
                if (String.IsNullOrEmpty(v))
                    continue;

                object t = Utilities.ParseEnum<T>(v);
                sum = sum | (int)t;

            }
            return sum;
        }
        #endregion

        public static string ExceptionToString(Exception e)
        {
            StringBuilder sb = new StringBuilder();


            // A null exception gives an empty string, which also ends the recursion.
            if (e == null)
                return "";


            sb.Append(e.Message);

            // Inner exceptions are appended recursively, one per line, giving for example
            // "outer\n\tInner -> inner".
            if (e.InnerException != null)
                sb.Append(string.Format("\n\tInner -> {0}", ExceptionToString(e.InnerException)));

            return sb.ToString();
        }
    }
}
