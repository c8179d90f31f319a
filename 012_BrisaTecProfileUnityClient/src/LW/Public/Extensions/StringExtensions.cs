using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace LW.Public.Extensions
{
    /// <summary>
    /// AES for the client's arg files, configuration files and filter secrets: the same string
    /// to string encryption as the credential files (ProfileUnityAesUtil).
    /// </summary>
    public static class StringExtensions
    {
        public static string AesEncrypt(this string value)
        {
            return ProfileUnityAesUtil.EncryptStringToStringAes(value);
        }

        public static string AesDecrypt(this string value)
        {
            return ProfileUnityAesUtil.DecryptStringFromStringAes(value);
        }
    }
}
