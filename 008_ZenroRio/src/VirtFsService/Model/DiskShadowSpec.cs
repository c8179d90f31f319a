using System.Collections.Generic;

namespace VirtFsService.Common.Model
{
    /// <summary>
    /// A disk shadow request as it comes on one stdin line in JSON: where the stub goes, where the
    /// data lives and how to reach it. Kind is s3, azureblob, googlecloud, cifs or composite (with
    /// BackingList).
    /// </summary>
    public class DiskShadowSpec
    {
        public string Kind { get; set; }

        public string LocalPath { get; set; }

        public string RemotePath { get; set; }

        public string BucketName { get; set; }

        /// <summary>0 means the configured default.</summary>
        public int BlockSizeBytes { get; set; }

        public long LastModifiedTicks { get; set; }

        public int MemoryCacheSizeMiB { get; set; }

        public string Region { get; set; }

        public string AwsServiceUrl { get; set; }

        public string AwsAccessKey { get; set; }

        public string AwsSecretKey { get; set; }

        public string AzureCredential { get; set; }

        public string AzureBlobContainerName { get; set; }

        public string AzureEndpointSuffix { get; set; }

        /// <summary>Base64 of the credential JSON.</summary>
        public string GoogleCredentialJson { get; set; }

        public List<DiskShadowSpec> BackingList { get; set; }
    }
}
