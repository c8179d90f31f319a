/*
 * Supplies Ninject with a HashAlgorithm, choosing it per request: CreateInstance reads the Windows
 * FIPS policy flag through the injected registry manager and returns SHA-256 when it is "1",
 * otherwise MD5.
 */
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;
using Ninject.Activation;
using System.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography
{
    public class FipsHashAlgorithmProvider : Provider<HashAlgorithm>
    {
        private readonly IRegistryManager _registryManager;

        public FipsHashAlgorithmProvider(IRegistryManager registryManager)
        {
            _registryManager = registryManager;
        }

        private bool IsFipsEnabled
        {
            get
            {
                const string keyName = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Lsa\FIPSAlgorithmPolicy";
                // Exact string match, so any other returned value yields false and MD5.
                return _registryManager.GetValue(keyName, "Enabled", RegistryView.Default) == "1";
            }
        }
        protected override HashAlgorithm CreateInstance(IContext context)
        {
            // The registry is read on every call, so a policy change affects later instances.
            return IsFipsEnabled ? new SHA256CryptoServiceProvider() : MD5.Create();
        }
    }
}
