/*
 * Builds Azure storage configuration and credentials from encrypted JSON stored in the registry,
 * and falls back to IAzureSettings and fixed defaults where a value is missing.
 * ReadFromRegistry(bool) probes four registry keys in order and passes each to
 * ReadFromRegistry(string, bool), which reads one value, decrypts it and deserializes it.
 * GetConfiguration and GetCredential build their results on that read. Primary and secondary
 * credentials sit in differently named registry values. Only primary results are cached, in three
 * fields that ClearCache resets together.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.Sys.Io.Cloud.Azure;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Azure
{
    public class AzureCredentialFileManager : IAzureCredentialFileManager
    {
        private readonly IRegistryManager _registryManager;
        private readonly IAzureSettings _settingsManager;
        private readonly ILogManager _logManager;
        
        // Cached values for storage settings
        private BrisaTec.Sys.Io.Cloud.Azure.AzureCredential _primaryCredentialCache;
        /// <summary>
        /// A null result is stored here too, but the != null check means a missing primary
        /// credential is read again on each call.
        /// </summary>
        private AzureCredentialFile _primaryCredentialFileCache;
        private BrisaTec.Sys.Io.Cloud.Azure.AzureConfiguration _primaryConfigurationCache;

        public AzureCredentialFileManager(IRegistryManager registryManager, IAzureSettings settingsManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _settingsManager = settingsManager;
            _logManager = logManager;
        }

        public AzureConfiguration GetConfiguration(bool primary)
        {
            _logManager.WriteDebug("AzureCredentialFileManager.GetConfiguration");
            
            // Secondary requests never touch the caches, so each one rereads the registry.
            if (primary && _primaryConfigurationCache != null)
            {
                _logManager.WriteDebug("Returning cached primary Azure configuration");
                return _primaryConfigurationCache;
            }
            
            AzureCredentialFile azureCredential = ReadFromRegistry(primary);

            // Each endpoint field takes the first non-empty value among the registry, then the
            // settings, then a constant; with no registry credential and empty settings, the
            // result is core.windows.net over https. Concurrency and transfer sizes always come
            // from the settings.
            AzureConfiguration result = new AzureConfiguration
            {
                EndpointSuffix =
                    azureCredential != null && !string.IsNullOrEmpty(azureCredential.EndpointSuffix)
                        ? azureCredential.EndpointSuffix
                        : !string.IsNullOrEmpty(_settingsManager.AzureEndpointSuffix)
                            ? _settingsManager.AzureEndpointSuffix
                            : "core.windows.net",
                EndpointProtocol =
                    azureCredential != null && !string.IsNullOrEmpty(azureCredential.EndpointProtocol)
                        ? azureCredential.EndpointProtocol
                        : !string.IsNullOrEmpty(_settingsManager.AzureEndpointProtocol)
                            ? _settingsManager.AzureEndpointProtocol
                            : "https",
                MaximumConcurrency = _settingsManager.AzureMaximumConcurrency,
                InitialTransferSizeMb = _settingsManager.AzureInitialTransferSizeMb,
                MaximumTransferSizeMb = _settingsManager.AzureMaximumTransferSizeMb
            };
            
            // The result is cached even when it was built only from defaults, so a credential
            // added to the registry later is not seen until ClearCache runs.
            if (primary)
            {
                _primaryConfigurationCache = result;
            }
            
            return result;
        }

        /// <summary>
        /// When the registry has no credential, this returns a credential whose fields are all
        /// null, never null itself, and that empty object is cached for primary requests.
        /// DefaultContainer is not set here.
        /// </summary>
        public AzureCredential GetCredential(bool primary)
        {
            _logManager.WriteDebug("AzureCredentialFileManager.GetCredential");
            
            if (primary && _primaryCredentialCache != null)
            {
                _logManager.WriteDebug("Returning cached primary Azure credential");
                return _primaryCredentialCache;
            }
            
            AzureCredentialFile azureCredential = ReadFromRegistry(primary);

            AzureCredential result = new AzureCredential
            {
                AccountName = azureCredential?.AccountName,
                AccountKey = azureCredential?.AccountKey,
                AzureSasUri = azureCredential?.AzureSasUri,
            };
            
            if (primary)
            {
                _primaryCredentialCache = result;
            }
            
            return result;
        }

        public AzureCredentialFile ReadFromRegistry(bool primary)
        {
            // The file cache is consulted only for primary requests and only once it holds a
            // non-null result.
            if (primary && _primaryCredentialFileCache != null)
            {
                _logManager.WriteDebug("Returning cached primary Azure credential file");
                return _primaryCredentialFileCache;
            }
            
            // The catch covers registry access errors; it returns null without touching the cache,
            // so the next call tries again.
            try
            {
                // The search order is current user, then its Wow6432Node view, then local machine,
                // then its Wow6432Node view; the first key that yields a credential wins.
                const string key = @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity";
                AzureCredentialFile azureCredential = ReadFromRegistry(key, primary);

                const string key2 = @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity";
                if (azureCredential == null)
                {
                    azureCredential = ReadFromRegistry(key2, primary);
                }

                const string key3 = @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity";
                if (azureCredential == null)
                {
                    azureCredential = ReadFromRegistry(key3, primary);
                }

                const string key4 = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity";
                if (azureCredential == null)
                {
                    azureCredential = ReadFromRegistry(key4, primary);
                }
                
                // Storing a null here leaves the cache empty, so the four-key probe repeats on the
                // next primary call.
                if (primary)
                {
                    _primaryCredentialFileCache = azureCredential;
                }
                
                return azureCredential;
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("Error reading Azure credential from registry: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads a single key: the value name depends on primary. A missing key, a missing value,
        /// empty data, or a decrypt or JSON failure each return null, so the four-key probe moves
        /// on to the next key.
        /// </summary>
        public AzureCredentialFile ReadFromRegistry(string key, bool primary)
        {
            string valueName = primary ? "AzureStorageCredentials" : "SecondaryAzureStorageCredentials";
            
            // First check if the key exists
            if (!_registryManager.HasKey(key, RegistryView.Default))
            {
                return null;
            }

            if (!_registryManager.HasValue(key, valueName, RegistryView.Default))
            {
                return null;
            }
            
            string data = _registryManager.GetValue(key, valueName, RegistryView.Default);
            
            // Only proceed if we have actual data
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            try
            {
                return FromJsonEncrypted(data);
            }
            catch (Exception e)
            {
                // Actual decryption/decoding error with valid data
                _logManager.WriteDebug("Error decrypting Azure credential: " + e.Message);
                return null;
            }
        }

        public AzureCredentialFile FromJson(string data)
        {
            return JsonConvert.DeserializeObject<AzureCredentialFile>(data);
        }

        public AzureCredentialFile FromJsonEncrypted(string data)
        {
            // The registry text is decrypted first and then parsed as JSON; either step can throw
            // on bad input.
            return JsonConvert.DeserializeObject<AzureCredentialFile>(ProfileUnityAesUtil.DecryptStringFromStringAes(data));
        }

        public string ToJson(AzureCredentialFile s3Credential)
        {
            // The JSON is written indented; the parameter name is kept as it stands.
            return JsonConvert.SerializeObject(s3Credential, Newtonsoft.Json.Formatting.Indented);
        }

        public string ToJsonEncrypted(AzureCredentialFile s3Credential)
        {
            string data = JsonConvert.SerializeObject(s3Credential, Newtonsoft.Json.Formatting.Indented);
            // Mirrors FromJsonEncrypted in reverse order: the object is serialized first, and the
            // JSON text is then encrypted.
            return ProfileUnityAesUtil.EncryptStringToStringAes(data);
        }
        
        /// <summary>
        /// This must be called after the registry credentials change; otherwise primary calls keep
        /// returning the cached objects, including empty ones built from defaults.
        /// </summary>
        public void ClearCache()
        {
            _logManager.WriteDebug("AzureCredentialFileManager.ClearCache - Clearing all cached credentials");
            _primaryCredentialCache = null;
            _primaryCredentialFileCache = null;
            _primaryConfigurationCache = null;
        }
    }
}
