/*
 * Loads S3 credentials and connection settings from an AES-encrypted JSON value in the Windows
 * registry, falling back to injected settings and built-in defaults. The parameterless
 * ReadFromRegistry probes four registry keys and caches the first file it decrypts, and both
 * GetConfiguration and GetCredential start from that call. The per-key overload does the lookup,
 * decryption and JSON parse, and turns each failure into null. Cached values live on the instance,
 * and nothing here clears them.
 */
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3
{
    public class S3CredentialFileManager : IS3CredentialFileManager
    {
        private readonly IRegistryManager _registryManager;
        private readonly IS3Settings _settingsManager;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Set by the first GetCredential call that finds a file; a NullS3Credential result is
        /// never stored here.
        /// </summary>
        private S3Credential _cachedCredential;
        /// <summary>
        /// Holds the first file found; once it is set, both ReadFromRegistry overloads return it,
        /// whatever key is passed.
        /// </summary>
        private S3CredentialFile _cachedCredentialFile;

        public S3CredentialFileManager(IRegistryManager registryManager, IS3Settings settingsManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _settingsManager = settingsManager;
            _logManager = logManager;
        }

        public S3Configuration GetConfiguration()
        {
            S3CredentialFile s3CredentialFile = ReadFromRegistry();

            // Endpoint precedence is the registry file's ServiceUrl, then the S3ServiceUrl
            // setting, then DefaultServiceUrl; with no registry value and an empty setting, the
            // default is used.
            string serviceURL = s3CredentialFile != null && !string.IsNullOrEmpty(s3CredentialFile.ServiceUrl) ? s3CredentialFile.ServiceUrl :
                (!string.IsNullOrEmpty(_settingsManager.S3ServiceUrl) ? _settingsManager.S3ServiceUrl : DefaultServiceUrl);

            // The timeout settings are strings parsed by Convert.ToInt32: "60000" gives 60000, an
            // empty string gives 300000 ms (five minutes), and a non-numeric value throws
            // FormatException out of this method.
            int readWriteTimeoutMs = !string.IsNullOrEmpty(_settingsManager.S3ReadWriteTimeoutMs) ?
                System.Convert.ToInt32(_settingsManager.S3ReadWriteTimeoutMs) : DefaultReadWriteTimeoutMs;

            int timeoutMs = !string.IsNullOrEmpty(_settingsManager.S3TimeoutMs) ? System.Convert.ToInt32(_settingsManager.S3TimeoutMs) : DefaultTimeoutMs;

            return new S3Configuration
            {
                ServiceUrl = serviceURL,
                ReadWriteTimeoutMs = readWriteTimeoutMs,
                TimeoutMs = timeoutMs
            };
        }

        /// <summary>
        /// Uses only the hard-coded defaults and ignores the registry and settings.
        /// </summary>
        public S3Configuration GetDefaultConfiguration()
        {
            string serviceURL = DefaultServiceUrl;

            int readWriteTimeoutMs = DefaultReadWriteTimeoutMs;

            int timeoutMs = DefaultTimeoutMs;

            return new S3Configuration
            {
                ServiceUrl = serviceURL,
                ReadWriteTimeoutMs = readWriteTimeoutMs,
                TimeoutMs = timeoutMs
            };
        }

        public S3Credential GetCredential()
        {
            if (_cachedCredential != null)
            {
                _logManager.WriteDebug("S3CredentialFileManager.GetCredential: Returning cached credential");
                return _cachedCredential;
            }

            S3CredentialFile s3CredentialFile = ReadFromRegistry();

            // This result is not cached, so each call retries the registry and picks up
            // credentials written later.
            if (s3CredentialFile == null)
            {
                return new NullS3Credential();
            }

            S3Credential s3Credential = new S3Credential
            {
                AccessKey = s3CredentialFile?.AccessKey,
                SecretKey = s3CredentialFile?.SecretKey,
            };

            _cachedCredential = s3Credential;
            return s3Credential;
        }

        /// <summary>
        /// Probes the current user key, its Wow6432Node view, the local machine key, then its
        /// Wow6432Node view; later keys are read only while earlier ones yield null.
        /// </summary>
        public S3CredentialFile ReadFromRegistry()
        {
            if (_cachedCredentialFile != null)
            {
                _logManager.WriteDebug("Returning cached S3 credential file");
                return _cachedCredentialFile;
            }
            
            try
            {
                string keyCurrentUser = @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity";
                S3CredentialFile s3CredentialFile = ReadFromRegistry(keyCurrentUser);

                string keyCurrentUserWoW = @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity";
                if (s3CredentialFile == null)
                {
                    s3CredentialFile = ReadFromRegistry(keyCurrentUserWoW);
                }

                string keyLocalMachine = @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity";
                if (s3CredentialFile == null)
                {
                    s3CredentialFile = ReadFromRegistry(keyLocalMachine);
                }

                string keyLocalMachineWoW = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity";
                if (s3CredentialFile == null)
                {
                    s3CredentialFile = ReadFromRegistry(keyLocalMachineWoW);
                }
                
                // A null result leaves the cache empty, so the next call probes all four keys
                // again.
                _cachedCredentialFile = s3CredentialFile;
                return s3CredentialFile;
            }
            catch 
            {
                // Exceptions from the registry calls are swallowed and reported as no credentials.
                return null;
            }
        }

        /// <summary>
        /// Defaults for GetConfiguration; both timeouts equal five minutes.
        /// </summary>
        public static readonly string DefaultServiceUrl = "https://s3.amazonaws.com";

        public static readonly int DefaultReadWriteTimeoutMs = 300000;

        public static readonly int DefaultTimeoutMs = 300000;

        /// <summary>
        /// Returns null when the key, the AmazonS3Credentials value or its content is missing, or
        /// when decryption or parsing throws.
        /// </summary>
        public S3CredentialFile ReadFromRegistry(string key)
        {
            if (_cachedCredentialFile != null)
            {
                _logManager.WriteDebug("Returning cached S3 credential file when key was sent.");
                return _cachedCredentialFile;
            }
            
            if (!_registryManager.HasKey(key))
            {
                return null;
            }

            if (!_registryManager.HasValue(key, "AmazonS3Credentials"))
            {
                return null;
            }

            string s3CredentialsEncrypted = _registryManager.GetValue(key, "AmazonS3Credentials");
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

        public S3CredentialFile FromJson(string data)
        {
            return JsonConvert.DeserializeObject<S3CredentialFile>(data);
        }

        /// <summary>
        /// Decrypts with the shared AES helper before parsing; an exception from either step
        /// reaches the caller.
        /// </summary>
        public S3CredentialFile FromJsonEncrypted(string data)
        {
            return JsonConvert.DeserializeObject<S3CredentialFile>(ProfileUnityAesUtil.DecryptStringFromStringAes(data));
        }

        public string ToJson(S3CredentialFile s3Credential)
        {
            return JsonConvert.SerializeObject(s3Credential, Formatting.Indented);
        }

        /// <summary>
        /// Inverse of FromJsonEncrypted: produces indented JSON, then AES-encrypts it into the
        /// string form that ReadFromRegistry expects.
        /// </summary>
        public string ToJsonEncrypted(S3CredentialFile s3Credential)
        {
            return ProfileUnityAesUtil.EncryptStringToStringAes(JsonConvert.SerializeObject(s3Credential, Formatting.Indented));
        }
    }
}
