using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography
{
    /// <summary>
    /// Encrypts the product's credential files with AES-256 (CBC, a fresh IV in front of each
    /// cipher text, Base64 out). The key is made at random on first use and kept in this
    /// machine's common application data folder, so text encrypted on another install can't be
    /// decrypted here.
    /// </summary>
    public static class ProfileUnityAesUtil
    {
        private static readonly object KeyLock = new object();

        private static string KeyFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ProfileUnity", "aes.key");

        public static string EncryptStringToStringAes(string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(plainText);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }

        public static string DecryptStringFromStringAes(string cipherText)
        {
            var bytes = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                aes.IV = bytes.Take(16).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 16, bytes.Length - 16));
            }
        }

        private static byte[] Key()
        {
            lock (KeyLock)
            {
                if (File.Exists(KeyFile))
                    return File.ReadAllBytes(KeyFile);
                var key = new byte[32];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(key);
                Directory.CreateDirectory(Path.GetDirectoryName(KeyFile));
                File.WriteAllBytes(KeyFile, key);
                return key;
            }
        }
    }
}
