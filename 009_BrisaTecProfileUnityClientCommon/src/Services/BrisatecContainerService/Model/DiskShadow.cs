using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// A local disk file backed by a remote one; a "Composite" shadow lists its backings in
    /// BackingList, tried in order.
    /// </summary>
    public class DiskShadow
    {
        public string Kind { get; set; }
        public string LocalPath { get; set; }
        public string RemotePath { get; set; }
        public string Region { get; set; }
        public long LastModifiedTicks { get; set; }
        public int MemoryCacheSizeMiB { get; set; }
        public string AwsAccessKey { get; set; }
        public string AwsSecretKey { get; set; }
        public string AwsServiceUrl { get; set; }
        public string BucketName { get; set; }
        public string AzureBlobContainerName { get; set; }
        public string AzureCredential { get; set; }
        public string AzureEndpointSuffix { get; set; }
        public string GoogleCredentialJson { get; set; }
        public string HashKey { get; set; }
        public List<DiskShadow> BackingList { get; set; } = new List<DiskShadow>();
    }
}
