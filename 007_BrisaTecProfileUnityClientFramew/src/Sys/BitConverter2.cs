/*
 * Converts between byte arrays and hexadecimal text, with or without the dash separators that
 * System.BitConverter.ToString produces.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public static class BitConverter2
    {
        public static byte[] HexToBytes(string hex)
        {
            var withDashes = hex.Contains("-");
            // Dashed text holds three characters per byte except the last. "0A-FF-10" has 8
            // characters, so 8/3+1 = 3 bytes; undashed "0AFF10" gives 6/2 = 3 bytes.
            var length = hex.Length >= 5 && withDashes ? (hex.Length / 3) + 1 : hex.Length / 2;
            var result = new byte[length];
            using (var hexReader = new System.IO.StringReader(hex))
            {
                for (var i = 0; i < length; i++)
                {
                    var first = (char)hexReader.Read();
                    var second = (char)hexReader.Read();
                    result[i] = System.Convert.ToByte(new string(new[] { first, second }), 16);
                    if (withDashes)
                    {
                        // Skips the separator after each pair; at the end of the text Read returns
                        // -1, so nothing is consumed.
                        hexReader.Read();
                    }
                }
            }
            return result;
        }

        public static string BytesToHex(byte[] bytes, bool dashes = false)
        {
            var hex = System.BitConverter.ToString(bytes);
            return !dashes ? hex.Replace("-", string.Empty) : hex;
        }
    }
}
