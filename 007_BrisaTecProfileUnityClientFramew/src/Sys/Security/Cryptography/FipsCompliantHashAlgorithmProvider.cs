using System.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography
{
    /// <summary>
    /// Gives SHA256 when Windows' FIPS policy is on (as FipsHashAlgorithmProvider reads it), else MD5.
    /// </summary>
    public class FipsCompliantHashAlgorithmProvider : IFipsCompliantHashAlgorithmProvider
    {
        private readonly FipsHashAlgorithmProvider _provider;

        public FipsCompliantHashAlgorithmProvider(IRegistryManager registryManager)
        {
            _provider = new FipsHashAlgorithmProvider(registryManager);
        }

        public HashAlgorithm CreateInstance()
        {
            return (HashAlgorithm)_provider.Create(null);
        }
    }
}
