using System.Text;

namespace ZenroRio.DiskShadow
{
    internal static class CacheKey
    {
        /// <summary>
        /// Generates a key for use in the cache. Technically the cache keys should follow the following rules:
        ///  * keys must be unique
        ///  * always have a static/default length
        /// </summary>
        public static string GetKey(string keyHash, long bufferPointer, long blockSize)
        {
            const int MaxDigitsInLong = 20; //Length of -9223372036854775808
            const int MaxDigitsInInt = 10; //Length of 2147483647
            var keyCapacity = keyHash.Length + 75;
            var sb = new StringBuilder(keyHash, keyCapacity);
            sb.Append('-');
            sb.Append(bufferPointer.ToString().PadLeft(MaxDigitsInLong, '0'));
            sb.Append('-');
            sb.Append(blockSize.ToString().PadLeft(MaxDigitsInInt, '0'));
            return sb.ToString();
        }
    }
}
