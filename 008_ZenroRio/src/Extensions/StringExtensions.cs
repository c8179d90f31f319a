using System.Text;

namespace ZenroRio.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Counts UTF-16 bytes, so "abc" gives 6. Null or empty gives 0.
        /// </summary>
        public static uint GetByteCount(this string strInput)
        {
            if (string.IsNullOrEmpty(strInput)) { return 0; }
            return (uint)Encoding.Unicode.GetByteCount(strInput);
        }
        
        public static byte[] GetBytes(this string strInput)
        {
            if (!string.IsNullOrEmpty(strInput)) { return Encoding.Unicode.GetBytes(strInput); }
            return new byte[] { };
        }
        
        /// <summary>
        /// Gets byte content of a string that is left-aligned and padded to the specified length 
        /// </summary>
        /// <param name="strInput">The source string</param>
        /// <param name="bufferSize">The size of the returned buffer.</param>
        public static byte[] GetBytesFixed(this string strInput, int bufferSize)
        {
            var bZeroPaddedBuffer = new byte[bufferSize];
            var bString = strInput.GetBytes();
            System.Array.Copy(bString, bZeroPaddedBuffer, bString.Length);
            return bZeroPaddedBuffer;
        }

        public static string ToHex(this byte[] bytes, bool upperCase)
        {
            var result = new StringBuilder(bytes.Length * 2);

            // Each byte becomes two hex digits, so {0x0A, 0xFF} gives "0aff" or "0AFF".
            for (var i = 0; i < bytes.Length; i++)
                result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));

            return result.ToString();
        }
    }
}
