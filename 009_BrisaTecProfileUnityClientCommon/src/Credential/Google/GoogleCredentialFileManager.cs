/*
 * Loads Google storage credentials from an AES-encrypted JSON value in the Windows registry and
 * caches them per instance. GetCredential probes four keys in order and wraps the first result's
 * CredentialsJson in a GoogleCredential, while ReadFromRegistry(key) does the single-key lookup,
 * decryption and parsing. Unlike the S3 manager, this class caches a miss too, so InvalidateCache
 * must be called to pick up credentials written later.
 */
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud.Google;
using Newtonsoft.Json;
using GoogleCredential = BrisaTec.Sys.Io.Cloud.Google.GoogleCredential;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Google
{
    public class GoogleCredentialFileManager : IGoogleCredentialFileManager
    {
        private readonly IRegistryManager _registryManager;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Set on the first GetCredential call even when nothing was found, and cleared only by
        /// InvalidateCache.
        /// </summary>
        private GoogleCredential _cachedCredential;

        public GoogleCredentialFileManager(IRegistryManager registryManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _logManager = logManager;
        }

        /// <summary>
        /// Builds a new default GoogleConfiguration on every call; no registry or settings are
        /// read.
        /// </summary>
        public GoogleConfiguration GetConfiguration()
        {
            return new GoogleConfiguration();
        }

        public GoogleCredential GetCredential()
        {
            if (_cachedCredential != null)
            {
                _logManager.WriteDebug("GoogleCredentialFileManager.GetCredential: Returning cached credential");
                return _cachedCredential;
            }

            _logManager.WriteDebug("GoogleCredentialFileManager.GetCredential: Cache miss, loading from registry");

            // Probe order is the current user key, its Wow6432Node view, the local machine key,
            // then its Wow6432Node view; later keys are read only while earlier ones yield null.
            string keyCurrentUser = @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity";
            GoogleCredentialFile googleCredentialFile = ReadFromRegistry(keyCurrentUser);

            string keyCurrentUserWoW = @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity";
            if (googleCredentialFile == null)
            {
                googleCredentialFile = ReadFromRegistry(keyCurrentUserWoW);
            }

            string keyLocalMachine = @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity";
            if (googleCredentialFile == null)
            {
                googleCredentialFile = ReadFromRegistry(keyLocalMachine);
            }

            string keyLocalMachineWoW = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity";
            if (googleCredentialFile == null)
            {
                googleCredentialFile = ReadFromRegistry(keyLocalMachineWoW);
            }

            // When no key yields a file, CredentialsJson is null, but the credential object is
            // still created and cached.
            GoogleCredential credential = new GoogleCredential
            {
                CredentialsJson = googleCredentialFile?.CredentialsJson
            };

            _cachedCredential = credential;
            return credential;
        }

        public void InvalidateCache()
        {
            _logManager.WriteDebug("GoogleCredentialFileManager.InvalidateCache: Clearing credential cache");
            _cachedCredential = null;
        }

        /// <summary>
        /// Returns null when the key, the GoogleStorageCredentials value or its content is missing,
        /// or when decryption or parsing throws; exceptions from the registry calls themselves are
        /// not caught, and nothing here is cached.
        /// </summary>
        public GoogleCredentialFile ReadFromRegistry(string key)
        {
            if (!_registryManager.HasKey(key))
            {
                return null;
            }

            if (!_registryManager.HasValue(key, "GoogleStorageCredentials"))
            {
                return null;
            }

            string s3CredentialsEncrypted = _registryManager.GetValue(key, "GoogleStorageCredentials");
            if (string.IsNullOrEmpty(s3CredentialsEncrypted))
            {
                return null;
            }

            try
            {
                return FromJsonEncrypted(s3CredentialsEncrypted);
            }
            catch
            {
                return null;
            }
        }

        public GoogleCredentialFile FromJson(string data)
        {
            return JsonConvert.DeserializeObject<GoogleCredentialFile>(data);
        }

        /// <summary>
        /// Decrypts with the shared AES helper before parsing; an exception from either step
        /// reaches the caller.
        /// </summary>
        public GoogleCredentialFile FromJsonEncrypted(string data)
        {
            return JsonConvert.DeserializeObject<GoogleCredentialFile>(ProfileUnityAesUtil.DecryptStringFromStringAes(data));
        }

        public string ToJson(GoogleCredentialFile s3Credential)
        {
            return JsonConvert.SerializeObject(s3Credential, Formatting.Indented);
        }

        /// <summary>
        /// Inverse of FromJsonEncrypted: produces indented JSON, then AES-encrypts it into the
        /// string form that ReadFromRegistry expects.
        /// </summary>
        public string ToJsonEncrypted(GoogleCredentialFile s3Credential)
        {
            return ProfileUnityAesUtil.EncryptStringToStringAes(JsonConvert.SerializeObject(s3Credential, Formatting.Indented));
        }
    }
}
