using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace GARRETEC.Public.Extensions
{
    /// <summary>
    /// AES for the LocalLicense registry entries: the same string to string encryption as the
    /// client's (ProfileUnityAesUtil).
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
