using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using BrisaTec.Sys.Io.Cloud.Cloud;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// Blob calls through WindowsAzure.Storage; a bucket is a container. The client is made on
    /// first use, so a file system can be built from an empty credential.
    /// </summary>
    internal class AzureStore : CloudStore
    {
        private readonly Lazy<CloudBlobClient> _client;
        private readonly AzureConfiguration _configuration;
        private int _concurrency;
        private int _transferSizeMb;

        public AzureStore(AzureCredential credential, AzureConfiguration configuration)
        {
            // A null configuration becomes all defaults, so later reads need no null checks.
            _configuration = configuration ?? new AzureConfiguration();
            _concurrency = _configuration.MaximumConcurrency;
            _transferSizeMb = _configuration.MaximumTransferSizeMb;
            // Captures the field, not the argument, so the client always sees a non-null
            // configuration.
            _client = new Lazy<CloudBlobClient>(() => CreateClient(credential, _configuration));
        }

        private CloudBlobClient Client => _client.Value;

        private static CloudBlobClient CreateClient(AzureCredential credential, AzureConfiguration configuration)
        {
            CloudBlobClient client;
            // UseSas without a SAS URI falls back to the account name and key.
            if (configuration.UseSas && !string.IsNullOrEmpty(credential?.AzureSasUri))
            {
                Uri sasUri = new Uri(credential.AzureSasUri);
                client = new CloudBlobClient(new Uri(sasUri.GetLeftPart(UriPartial.Path)), new StorageCredentials(sasUri.Query));
            }
            else
            {
                string protocol = string.IsNullOrEmpty(configuration.EndpointProtocol) ? "https" : configuration.EndpointProtocol;
                string suffix = string.IsNullOrEmpty(configuration.EndpointSuffix) ? "core.windows.net" : configuration.EndpointSuffix;
                StorageCredentials storageCredentials = new StorageCredentials(credential?.AccountName, credential?.AccountKey);
                client = IPAddress.TryParse(new Uri(protocol + "://" + suffix).Host, out _)
                    ? new CloudBlobClient(new Uri(protocol + "://" + suffix + "/" + credential?.AccountName), storageCredentials)
                    : new CloudStorageAccount(storageCredentials, credential?.AccountName, suffix, protocol == "https").CreateCloudBlobClient();
            }
            if (configuration.InitialTransferSizeMb > 0)
            {
                // Example: 4 gives 4194304 bytes, and blobs up to that size go up in one request;
                // the long factors keep the product from overflowing int.
                client.DefaultRequestOptions.SingleBlobUploadThresholdInBytes = configuration.InitialTransferSizeMb * 1024L * 1024L;
            }
            return client;
        }

        private CloudBlobContainer Container(string bucket)
        {
            return Client.GetContainerReference(bucket);
        }

        private BlobRequestOptions Options()
        {
            // Null options let the client's default request options apply.
            return _concurrency > 0 ? new BlobRequestOptions { ParallelOperationThreadCount = _concurrency } : null;
        }

        internal override bool BucketExists(string bucket)
        {
            return Container(bucket).Exists();
        }

        internal override StoreObject Head(string bucket, string key)
        {
            CloudBlob blob = Container(bucket).GetBlobReference(key);
            if (!blob.Exists())
            {
                return null;
            }
            // LastModified stays null when the service gave none.
            return new StoreObject { Key = key, Length = blob.Properties.Length, LastModified = blob.Properties.LastModified?.UtcDateTime };
        }

        internal override Stream OpenRead(string bucket, string key)
        {
            return Container(bucket).GetBlobReference(key).OpenRead(null, Options());
        }

        internal override void Write(string bucket, string key, Stream content)
        {
            CloudBlockBlob blob = Container(bucket).GetBlockBlobReference(key);
            if (_transferSizeMb > 0)
            {
                // Read on each call, so a Tune between calls takes effect on the next write.
                // Example: 4 gives 4194304 bytes per block.
                blob.StreamWriteSizeInBytes = _transferSizeMb * 1024 * 1024;
            }
            blob.UploadFromStream(content, null, Options());
        }

        /// <summary>
        /// Starts the service-side copy and waits until it is no longer pending.
        /// </summary>
        internal override void Copy(string sourceBucket, string sourceKey, string destBucket, string destKey)
        {
            CloudBlob source = Container(sourceBucket).GetBlobReference(sourceKey);
            CloudBlockBlob dest = Container(destBucket).GetBlockBlobReference(destKey);
            dest.StartCopy(source.Uri);
            dest.FetchAttributes();
            // Polled every half second with no time limit; a copy that stays pending blocks this
            // thread.
            while (dest.CopyState.Status == CopyStatus.Pending)
            {
                Thread.Sleep(500);
                dest.FetchAttributes();
            }
            if (dest.CopyState.Status != CopyStatus.Success)
            {
                // A failed or aborted copy surfaces as IOException with the service's description.
                throw new IOException("copy of '" + source.Uri + "' ended " + dest.CopyState.Status + ": " + dest.CopyState.StatusDescription);
            }
        }

        internal override void Delete(string bucket, string key)
        {
            // A missing blob is not an error.
            Container(bucket).GetBlobReference(key).DeleteIfExists();
        }

        internal override List<StoreObject> List(string bucket, string prefix, bool recursive)
        {
            List<StoreObject> result = new List<StoreObject>();
            BlobContinuationToken token = null;
            do
            {
                // With recursive false the listing is hierarchical, so folders come back as
                // CloudBlobDirectory items and are stored with IsPrefix set.
                BlobResultSegment segment = Container(bucket).ListBlobsSegmented(prefix, recursive, BlobListingDetails.None, null, token, null, null);
                foreach (IListBlobItem item in segment.Results)
                {
                    if (item is CloudBlob blob)
                    {
                        result.Add(new StoreObject { Key = blob.Name, Length = blob.Properties.Length, LastModified = blob.Properties.LastModified?.UtcDateTime });
                    }
                    else if (item is CloudBlobDirectory directory)
                    {
                        result.Add(new StoreObject { Key = directory.Prefix, IsPrefix = true });
                    }
                }
                // A null token marks the last segment.
                token = segment.ContinuationToken;
            }
            while (token != null);
            return result;
        }

        internal override List<string> Buckets()
        {
            List<string> result = new List<string>();
            BlobContinuationToken token = null;
            do
            {
                ContainerResultSegment segment = Client.ListContainersSegmented(token);
                result.AddRange(segment.Results.Select(x => x.Name));
                token = segment.ContinuationToken;
            }
            while (token != null);
            return result;
        }

        /// <summary>
        /// The blob service does not tell a container's region.
        /// </summary>
        internal override string Region(string bucket)
        {
            return null;
        }

        /// <summary>
        /// Values take effect on the next OpenRead or Write; zero or less restores the SDK
        /// defaults.
        /// </summary>
        internal override void Tune(int concurrency, int transferSizeMb)
        {
            _concurrency = concurrency;
            _transferSizeMb = transferSizeMb;
        }
    }
}
