/*
 * Converts between hex strings and byte arrays; HexToBytes accepts packed pairs such as "ABCD" or
 * dash-separated pairs such as "AB-CD", the form BytesToHex produces when dashes are kept.
 */
using System;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys
{
    public static class BitConverter2
    {
        public static byte[] HexToBytes(string hex)
        {
            bool dashes = hex.Contains("-");

            // With dashes, each byte after the first takes three chars, so "AB-CD-EF" (8 chars)
            // gives 8/3+1 = 3 bytes, while packed "ABCD" gives 4/2 = 2.
            int byteLength = (hex.Length >= 5) && dashes
                ? hex.Length / 3 + 1
                : hex.Length / 2;

            byte[] bytes = new byte[byteLength];
            StringReader stringReader = new StringReader(hex);

            for (int i = 0; i < byteLength; i++)
            {
                char firstChar = (char) stringReader.Read();
                char secondChar = (char) stringReader.Read();

                bytes[i] = Convert.ToByte(new string(new[] {firstChar, secondChar}), 16);

                if (dashes)
                {
                    stringReader.Read();
                }
            }

            stringReader.Dispose();

            return bytes;
        }

        public static string BytesToHex(byte[] bytes, bool dashes = false)
        {
            string hex = BitConverter.ToString(bytes);

            return !dashes
                ? hex.Replace("-", string.Empty)
                : hex;
        }
    }
}
