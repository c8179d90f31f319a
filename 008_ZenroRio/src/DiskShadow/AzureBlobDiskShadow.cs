using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using VirtFsService.Common.BundleSupport;
using VirtFsService.Common.Caching;
using VirtFsService.Common.Utility;

namespace ZenroRio.DiskShadow
{
    /// <summary>
    /// Azure Storage Blob disk shadow
    /// </summary>
    public class AzureBlobDiskShadow : IDiskShadow
    {
        private readonly CloudBlobContainer _container;
        private readonly string _azureCredential;
        public IBlockReader BlockReader { get; set; }
        public IFileCacheManager FileCacheManager { get; set; }
        public string BucketName { get; }
        
        public string HashKey { get; }
        public bool FaOneMode { get; set; }
        private string _lastCacheKey = string.Empty;
        
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// MemCacheSizeMb is given in MB. A credential starting with "http" is used as a SAS
        /// container URL, and anything else is parsed as a storage account connection string.
        /// </summary>
        public AzureBlobDiskShadow(IFileCacheManager cacheManager, string azureCredential, string containerName, string localPath,
            string remotePath, long lastModifiedTicks, long blockSize, ulong MemCacheSizeMb, bool metadataOnly = false)
        {
            BucketName = containerName;
            BlockSize = blockSize;
            ContainerName = containerName;
            LocalPath = localPath;
            RemotePath = remotePath;
            _azureCredential = azureCredential;
            MemCache = new LFUCache(MemCacheSizeMb);
            
            //Get reference to the container and the blob
            if (azureCredential.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                Logger.Debug($"Using SAS url: {AzureUtil.MaskSignature(azureCredential)}");
                _container = new CloudBlobContainer(new Uri(azureCredential));
            }
            else //Azure Storage account given
            {
                Logger.Debug("Using full azure credential information");
                var client = CloudStorageAccount.Parse(azureCredential).CreateCloudBlobClient();
                _container = client.GetContainerReference(ContainerName);
            }
            
            FileCacheManager = cacheManager;

            // This hash is the prefix of every cache key for this blob, used by ClearCache and the
            // "_Length" entry. It changes if the container or remote path changes.
            HashKey = DiskShadowHelper.CalculateHash(ContainerName + RemotePath);
            LastModifiedTicks = lastModifiedTicks;
            
            if (!metadataOnly)
            {
                // This runs before RemoteSize is set, so the block reader and the FA1 block
                // dictionary work on a RemoteSize of 0 at this point. It also sets FaOneMode,
                // which GetLengthAsync reads next.
                BlockReaderFactory.InitializeShadowBlockReader(this);
            }
            
            // Initialize RemoteSize with network error handling
            try
            {
                // The constructor blocks here until the length is known from the cache or from
                // Azure.
                var remoteSizeTask = GetLengthAsync();
                remoteSizeTask.Wait();
                RemoteSize = remoteSizeTask.Result;
            }
            catch (Exception ex) when (DiskShadowHelper.IsNetworkException(ex))
            {
                Logger.Warn(
                    $"Network exception during Azure blob disk shadow construction for {RemotePath}. " +
                    $"Operating in offline mode with cached data only. Exception: {ex.GetType().Name} - {ex.Message}");
                
                // Try to get size from cache
                var cachedSizeKey = HashKey + "_Length";
                var cachedSize = FileCacheManager.Get<long>(cachedSizeKey).Result;
                
                if (cachedSize.HasValue)
                {
                    Logger.Info($"Using cached RemoteSize {cachedSize.Value} for {RemotePath} in offline mode.");
                    RemoteSize = cachedSize.Value;
                }
                else
                {
                    Logger.Warn($"No cached RemoteSize available for {RemotePath}. Setting to 0.");
                    // With no network and no cached length, the shadow reports size 0, and reads
                    // depend entirely on cached blocks.
                    RemoteSize = 0;
                }
            }
        }

        public DiskShadowKinds Kind { get; } = DiskShadowKinds.AzureBlob;

        public string ContainerName { get; }

        public string LocalPath { get; }

        public string RemotePath { get; }

        public long RemoteSize { get; }
        
        public long LastModifiedTicks { get; }

        public long BlockSize { get; }
        
        public LFUCache MemCache { get; private set; }
        
        public BlockDictionary BlockDictionary { get; set; }

        public void ClearCache()
        {
            // Removes every file cache entry whose key starts with HashKey, including the cached
            // length.
            foreach (var key in FileCacheManager.Cache.GetKeys())
            {
                if (!key.StartsWith(HashKey)) continue;
                
                FileCacheManager.Cache.Remove(key, false);
            }
        }

        /// <summary>
        /// Performs synchronous read from disk.
        /// <remarks>Generally you should use the async version. So use <see cref="ReadAsync"/> instead</remarks>
        /// </summary>
        /// <param name="position">Position to read from</param>
        /// <param name="bytesToRead">number of bytes to read</param>
        /// <returns>Array with data read from disk</returns>
        public ShadowIoResults Read(long position, int bytesToRead)
        {
            // The shared block reader handles the cache lookup. This method only supplies the
            // remote fetch callback and this blob's size and block size.
            return BlockReader.ReadRemoteBlock(FileCacheManager,
                ReadRemoteDataNative, HashKey,
                RemoteSize, position, bytesToRead,
                BlockSize);
        }
        
        /// <summary>
        /// <b>Async</b>Performs <b>asynchronous</b> read from disk.
        /// </summary>
        /// <param name="position">Position to read from</param>
        /// <param name="bytesToRead">number of bytes to read</param>
        /// <returns>Array with data read from disk</returns>
        public async Task<ShadowIoResults> ReadAsync(long position, int bytesToRead)
        {
            return await Task.Run(() => Read(position, bytesToRead));
        }

        /// <inheritdoc />
        /// <exception cref="NotImplementedException">Write is unsupported for Azure blob</exception>
        public Task<ShadowIoResults> WriteAsync(byte[] writeBuffer, long position, int bytesToWrite)
        {
            throw new NotImplementedException();
        }

        public byte[] ReadRemoteDataNative(long rangeStart, long bytesToRead)
        {
            // Network operation - can throw SocketException, HttpRequestException, etc.
            try
            {
                var blob = _container.GetBlockBlobReference(RemotePath);
                var resultBytes = new byte[bytesToRead];
                // Wait wraps failures in an AggregateException. IsNetworkException decides whether
                // that counts as offline.
                blob.DownloadRangeToByteArrayAsync(resultBytes, 0, rangeStart, bytesToRead).Wait();
                return resultBytes;
            }
            catch (Exception ex) when (DiskShadowHelper.IsNetworkException(ex))
            {
                Logger.Warn(
                    $"Network exception reading Azure blob block at position {rangeStart} for {RemotePath}. " +
                    $"Operating in offline mode - will use cached data if available. Exception: {ex.GetType().Name} - {ex.Message}");
                
                // Return empty array - caller will fall back to cache
                return new byte[0];
            }
        }

        public IDiskShadow CreateFor(string remotePath, bool metadataOnly = false)
        {
            //MemCache size is in bytes, but constructor takes MB, so convert here.
            return new AzureBlobDiskShadow(FileCacheManager, _azureCredential, ContainerName, LocalPath, remotePath, LastModifiedTicks, BlockSize, MemCache.MaxSizeBytes / 1024 / 1024, metadataOnly);
        }

        private string GetCacheKey(long position, int bytesToRead)
        {
            return $"{HashKey}{position}{bytesToRead}";
        }

        /// <summary>
        /// Gets the length of the Azure blob, either from cache or from Azure itself.
        /// </summary>
        private async Task<long> GetLengthAsync()
        {
            var cachedLengthKey = HashKey + "_Length";
            var cachedLength = await FileCacheManager.Get<long>(cachedLengthKey);
            if (cachedLength.HasValue)
            {
                Logger.Debug($"Got cached length back. Type: {cachedLength.GetType()}.");
                return cachedLength.Value;
            }

            // In FA1 mode the length is the summed uncompressed size from the block dictionary.
            // That dictionary must already be built, or this throws.
            if (FaOneMode)
            {
                FileCacheManager.Add(cachedLengthKey, BlockDictionary.TotalUncompressedSize.Value);
                return BlockDictionary.TotalUncompressedSize.Value;
            }
                
            // Network operation - wrap in try-catch for offline mode resilience
            try
            {
                var blob = _container.GetBlockBlobReference(RemotePath);
                await blob.FetchAttributesAsync();
                var length = blob.Properties.Length;
                Logger.Debug($"Remote Azure blob: {RemotePath} is {length} bytes in size.");
                // Cache the blob length for future requests when network is offline
                FileCacheManager.Add(cachedLengthKey, length);
                return length;
            }
            catch (Exception ex) when (DiskShadowHelper.IsNetworkException(ex))
            {
                Logger.Warn(
                    $"Network exception while fetching Azure blob attributes for {RemotePath}. " +
                    $"Operating in offline mode. Cached length will be used if available. Exception: {ex.GetType().Name} - {ex.Message}");
                
                // If we have cached length, use it
                if (cachedLength.HasValue)
                {
                    return cachedLength.Value;
                }
                
                // If no cached length, log warning but continue
                // Reads will rely entirely on cache
                Logger.Warn($"No cached length available for {RemotePath}. Returning 0. Reads will rely entirely on cache.");
                return 0;
            }
        }
    }
}
