/*
 * Converts between hexadecimal strings and text and checks whether a string is hex. Decoding reads
 * two hex digits per character. Encoding writes each UTF-8 byte as two lowercase hex digits. Each
 * method catches its own exceptions rather than throwing.
 */
namespace MelvaRix.Utilities
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;

    public class HexAsciiConverter
    {


        public static string HextoAscii(string hexStr)
        {
            try
            {
                string HexAsciiResult = string.Empty;

                // Walks the string in pairs, so "4142" gives 0x41 and 0x42 and then "AB". An odd
                // length makes the last Substring throw, and a non-hex pair makes Convert throw.
                // Null input also throws. In every such case the catch returns an empty string
                // instead of the characters decoded so far.
                for (int i = 0; i < hexStr.Length; i += 2)
                {
                    string HexChar = string.Empty;
                    // Extract two characters from the given String.
                    HexChar = hexStr.Substring(i, 2);
                    // Each pair's numeric value is used directly as a character code, for example
                    // 0x41 gives 'A'.
                    uint x = Convert.ToUInt32(HexChar, 16);
                    // Type-casting to convert the decimal numeric value to an ASCII character
                    char b = Convert.ToChar(x);
                    HexAsciiResult += b.ToString();
                }

                return HexAsciiResult;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            return string.Empty;
        }

        public static string AsciiToHex(string ascii)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // convert to byte array and convert each element to its hex string
                byte[] bytes = Encoding.UTF8.GetBytes(ascii);

                foreach (byte hex in bytes)
                {
                    // "x2" pads each byte to two lowercase digits, so 'A' (0x41) gives "41" and a
                    // newline gives "0a".
                    sb.Append(string.Format("{0:x2}", hex));
                }


                return sb.ToString();
            }
            catch (Exception e)
            {
                // On failure, such as null input, the exception message is returned in place of
                // hex text.
                return e.Message;
            }
        }

        public static bool IsStringHex(string? test)
        {
            try
            {
                // \A and \Z anchor the match to the whole string, and + needs at least one digit,
                // so an empty string gives false. Regex.IsMatch throws on null, and the catch
                // turns that into false.
                return Regex.IsMatch(test, @"\A\b[0-9a-fA-F]+\b\Z");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                return false;
            }
        }
    }
}
