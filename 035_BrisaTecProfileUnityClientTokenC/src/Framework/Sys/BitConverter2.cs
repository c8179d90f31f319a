/*
 * Converts between byte arrays and hex text, optionally with dashes between bytes: HexToBytes
 * reads two characters per byte and skips one more after each when the text holds a dash, and
 * BytesToHex strips BitConverter's dashes unless asked to keep them.
 */
using System;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys {
    public static class BitConverter2 {

        public static byte[] HexToBytes(string hex) {
            bool containsDashes = hex.Contains("-");
            // For "0A-1B-2C", 8 / 3 + 1 gives 3 bytes; for "0A1B2C", 6 / 2 gives 3.
            int bytesSize = (hex.Length >= 5 && containsDashes) ? hex.Length / 3 + 1 : hex.Length / 2;

            byte[] bytes = new byte[bytesSize];

            using(StringReader strReader = new StringReader(hex)) {
                for(int i = 0; i < bytesSize; i++) {
                    char c1 = (char)strReader.Read();
                    char c2 = (char)strReader.Read();
                    bytes[i] = Convert.ToByte(new string(new char[] { c1, c2 }), 16);
                    if(containsDashes)
                        strReader.Read();
                }
            }

            return bytes;
        }

        public static string BytesToHex(byte[] bytes, bool dashes = false) {
            string hexString = BitConverter.ToString(bytes);
            if(!dashes)
                hexString = hexString.Replace("-", string.Empty);
            return hexString;
        }
    }
}
