/*
 * Builds CloudCredentials bundles for S3, Azure and Google from three provider-specific file
 * managers, and memoizes each result in a per-instance dictionary. Every private getter goes
 * through GetCachedItem under a fixed string key, so repeated Get, GetLw, GetReadWrite and
 * GetReadOnly calls reuse the same objects until ClearCache empties the dictionary. The four
 * public builders differ in where the S3 pieces come from and in how the Azure configuration is
 * handed out: either the shared cached object, or a copy with UseSas set for the access mode.
 */
using System;
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public class CloudCredentialFileManager : ICloudCredentialFileManager
    {
        private readonly IS3CredentialFileManager _s3CredentialFileManager;
        private readonly IAzureCredentialFileManager _azureCredentialFileManager;
        private readonly IGoogleCredentialFileManager _googleCredentialFileManager;

        /// <summary>
        /// Holds values of different types under string keys such as "S3Credential" or
        /// "AzureConfiguration_True". Each getter must use its own key, because GetCachedItem casts
        /// whatever is stored under a key to the requested type.
        /// </summary>
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        public CloudCredentialFileManager(IS3CredentialFileManager s3CredentialFileManager, IAzureCredentialFileManager azureCredentialFileManager, 
            IGoogleCredentialFileManager googleCredentialFileManager)
        {
            _s3CredentialFileManager = s3CredentialFileManager;
            _azureCredentialFileManager = azureCredentialFileManager;
            _googleCredentialFileManager = googleCredentialFileManager;
        }

        /// <summary>
        /// Returns the value stored under key, or runs factory once and stores its result. A null
        /// result is stored too, so later calls return null without calling the factory again. If
        /// factory throws, nothing is stored and the next call retries.
        /// </summary>
        private T GetCachedItem<T>(string key, Func<T> factory)
        {
            if (_cache.TryGetValue(key, out var cachedItem))
            {
                return (T) cachedItem;
            }

            var item = factory.Invoke();
            _cache[key] = item;
            return item;
        }

        private S3Credential GetS3Credential() => GetCachedItem("S3Credential", () => _s3CredentialFileManager.GetCredential());

        private S3Configuration GetS3Configuration() => GetCachedItem("S3Configuration", () => _s3CredentialFileManager.GetConfiguration());

        private AzureCredential GetAzureCredential(bool primary)
        {
            // A bool interpolates as "True" or "False", so primary and secondary Azure entries
            // live under separate keys; for example, primary true gives "AzureCredential_True".
            var key = $"AzureCredential_{primary}";
            return GetCachedItem(key, () => _azureCredentialFileManager.GetCredential(primary));
        }

        private AzureConfiguration GetAzureConfiguration(bool primary)
        {
            var key = $"AzureConfiguration_{primary}";
            return GetCachedItem(key, () => _azureCredentialFileManager.GetConfiguration(primary));
        }

        private GoogleCredential GetGoogleCredential() => GetCachedItem("GoogleCredential", () => _googleCredentialFileManager.GetCredential());

        private GoogleConfiguration GetGoogleConfiguration() => GetCachedItem("GoogleConfiguration", () => _googleCredentialFileManager.GetConfiguration());

        /// <summary>
        /// Has its own key, so the default S3 configuration used by GetLw and the regular one used
        /// by the other builders can be cached side by side.
        /// </summary>
        private S3Configuration GetDefaultS3Configuration() => GetCachedItem("DefaultS3Configuration", () => _s3CredentialFileManager.GetDefaultConfiguration());

        public CloudCredentials Get(bool azurePrimary)
        {
            // The objects placed here are the cached instances themselves, so any change a caller
            // makes to them is seen by every later call until ClearCache.
            return new CloudCredentials
            {
                S3Credential = GetS3Credential(),
                S3Configuration = GetS3Configuration(),
                AzureCredential = GetAzureCredential(azurePrimary),
                AzureConfiguration = GetAzureConfiguration(azurePrimary),
                GoogleCredential = GetGoogleCredential(),
                GoogleConfiguration = GetGoogleConfiguration()
            };
        }

        public CloudCredentials GetLw()
        {
            // The S3 credential is read from LwCloud on each call and is never cached here, while
            // the Azure pieces always come from the primary entries.
            var s3Credential = LwCloud.AppCredentials;
            return new CloudCredentials
            {
                S3Credential = s3Credential,
                S3Configuration = GetDefaultS3Configuration(),
                AzureCredential = GetAzureCredential(true),
                AzureConfiguration = GetAzureConfiguration(true),
                GoogleCredential = GetGoogleCredential(),
                GoogleConfiguration = GetGoogleConfiguration()
            };
        }

        /// <summary>
        /// Keeps the selected Azure credential, with a copy of its configuration that has SAS
        /// turned off.
        /// </summary>
        public CloudCredentials GetReadWrite(bool azurePrimary)
        {
            var s3Credential = GetS3Credential();
            var s3Configuration = GetS3Configuration();
            var azurePrimaryCredential = GetAzureCredential(azurePrimary);
            var azurePrimaryConfiguration = GetAzureConfiguration(azurePrimary);
            // Copying, rather than setting UseSas on the cached object, leaves the shared cached
            // configuration unchanged for Get and GetReadOnly.
            var azureConfiguration = WithSas(azurePrimaryConfiguration, false);

            return new CloudCredentials
            {
                S3Credential = s3Credential,
                S3Configuration = s3Configuration,
                AzureCredential = azurePrimaryCredential,
                AzureConfiguration = azureConfiguration,
                GoogleCredential = GetGoogleCredential(),
                GoogleConfiguration = GetGoogleConfiguration()
            };
        }

        public CloudCredentials GetReadOnly(bool azurePrimary)
        {
            var s3Credential = GetS3Credential();
            var s3Configuration = GetS3Configuration();
            var azurePrimaryCredential = GetAzureCredential(azurePrimary);
            var azurePrimaryConfiguration = GetAzureConfiguration(azurePrimary);
            // SAS is switched on only when the credential carries a non-empty AzureSasUri; for
            // example, a credential whose AzureSasUri is null gets UseSas false. The credential is
            // dereferenced here, so this method needs a non-null Azure credential from the file
            // manager.
            var azureConfiguration = WithSas(azurePrimaryConfiguration, !string.IsNullOrEmpty(azurePrimaryCredential.AzureSasUri));

            return new CloudCredentials
            {
                S3Credential = s3Credential,
                S3Configuration = s3Configuration,
                AzureCredential = azurePrimaryCredential,
                AzureConfiguration = azureConfiguration,
                GoogleCredential = GetGoogleCredential(),
                GoogleConfiguration = GetGoogleConfiguration()
            };
        }

        /// <summary>
        /// A copy of the configuration with UseSas set; the cached one is shared by the read-only
        /// and read-write file systems, which set it differently.
        /// </summary>
        private static AzureConfiguration WithSas(AzureConfiguration configuration, bool useSas)
        {
            // Only these six properties are carried to the copy; any further property on
            // AzureConfiguration would come back at its default value in read-only and read-write
            // bundles.
            return new AzureConfiguration
            {
                UseSas = useSas,
                EndpointProtocol = configuration.EndpointProtocol,
                EndpointSuffix = configuration.EndpointSuffix,
                MaximumConcurrency = configuration.MaximumConcurrency,
                InitialTransferSizeMb = configuration.InitialTransferSizeMb,
                MaximumTransferSizeMb = configuration.MaximumTransferSizeMb
            };
        }

        /// <summary>
        /// Clears all cached items
        /// You may want to call this if events are expected to change credentials returned from Get()
        /// </summary>
        public void ClearCache()
        {
            // After this, each getter calls its file manager again on next use.
            _cache.Clear();
        }
    }
}
