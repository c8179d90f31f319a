using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FlexDisk.Common.Extensions.BrivoTra.Extensions
{
    /// <summary>
    /// AES for settings shipped encrypted in a config, in the form of 007's ProfileUnityAesUtil
    /// (Base64 of a 16-byte IV followed by the AES-256-CBC cipher text of the UTF-8 text). A shipped
    /// value must read on every install, so the key is fixed: the SHA-256 hash of KeyPhrase.
    /// </summary>
    public static class StringExtensions
    {
        private const string KeyPhrase = "FlexDisk.Common";

        public static string AesDecrypt(this string cipherText)
        {
            var bytes = Convert.FromBase64String(cipherText);
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(KeyPhrase));
                aes.IV = bytes.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16));
            }
        }
    }
}
