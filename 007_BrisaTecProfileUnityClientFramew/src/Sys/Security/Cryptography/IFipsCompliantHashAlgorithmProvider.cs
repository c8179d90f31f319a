/*
 * Hands out a HashAlgorithm instance from one factory method.
 */
using System.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography
{
    public interface IFipsCompliantHashAlgorithmProvider
    {
        HashAlgorithm CreateInstance();
    }
}
