using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using log4net;
using VirtFsService.Common.Caching;

namespace ZenroRio.DiskShadow
{
    /// <summary>
    /// Amazon S3 (or S3-compatible, through serviceUrl) object disk shadow.
    /// </summary>
    public class S3DiskShadow : IDiskShadow, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly AWSCredentials _credentials;
        private readonly string _region;
        private readonly string _serviceUrl;
        private readonly AmazonS3Client _client;

        public S3DiskShadow(IFileCacheManager cacheManager, AWSCredentials credentials, string localPath, string bucketName,
            string remotePath, long blockSize, string region, long lastModifiedTicks, string serviceUrl, ulong MemCacheSizeMb,
            bool metadataOnly = false)
        {
            FileCacheManager = cacheManager;
            _credentials = credentials;
            _region = region;
            _serviceUrl = serviceUrl;
            LocalPath = localPath;
            BucketName = bucketName;
            RemotePath = remotePath;
            BlockSize = blockSize;
            LastModifiedTicks = lastModifiedTicks;
            MemCache = new LFUCache(MemCacheSizeMb);
            HashKey = DiskShadowHelper.CalculateHash(BucketName + RemotePath);

            // A service URL (an S3-compatible store) is addressed by path; otherwise the region's endpoint.
            var config = new AmazonS3Config();
            if (string.IsNullOrEmpty(serviceUrl))
            {
                config.RegionEndpoint = RegionEndpoint.GetBySystemName(region);
            }
            else
            {
                config.ServiceURL = serviceUrl;
                config.ForcePathStyle = true;
                config.AuthenticationRegion = region;
            }

            _client = new AmazonS3Client(credentials, config);

            if (!metadataOnly)
            {
                BlockReaderFactory.InitializeShadowBlockReader(this);
            }

            try
            {
                RemoteSize = GetLength();
            }
            catch (Exception ex) when (DiskShadowHelper.IsNetworkException(ex))
            {
                Logger.Warn($"Network exception during S3 disk shadow construction for {RemotePath}. " +
                            $"Operating in offline mode with cached data only. Exception: {ex.GetType().Name} - {ex.Message}");
                RemoteSize = FileCacheManager.Get<long>(HashKey + "_Length").Result ?? 0;
            }
        }

        public DiskShadowKinds Kind { get; } = DiskShadowKinds.S3;
        public string BucketName { get; }
        public string HashKey { get; }
        public IBlockReader BlockReader { get; set; }
        public IFileCacheManager FileCacheManager { get; }
        public string LocalPath { get; }
        public string RemotePath { get; }
        public long RemoteSize { get; }
        public long LastModifiedTicks { get; }
        public long BlockSize { get; }
        public LFUCache MemCache { get; }
        public bool FaOneMode { get; set; }
        public BlockDictionary BlockDictionary { get; set; }

        public void ClearCache()
        {
            foreach (var key in FileCacheManager.Cache.GetKeys())
            {
                if (key.StartsWith(HashKey))
                {
                    FileCacheManager.Cache.Remove(key, false);
                }
            }
        }

        public ShadowIoResults Read(long position, int bytesToRead)
        {
            return BlockReader.ReadRemoteBlock(FileCacheManager, ReadRemoteDataNative, HashKey, RemoteSize, position,
                bytesToRead, BlockSize);
        }

        public async Task<ShadowIoResults> ReadAsync(long position, int bytesToRead)
        {
            return await Task.Run(() => Read(position, bytesToRead));
        }

        public Task<ShadowIoResults> WriteAsync(byte[] writeBuffer, long position, int bytesToWrite)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads a byte range of the object. A network failure gives an empty array, so the caller
        /// falls back to the cache.
        /// </summary>
        public byte[] ReadRemoteDataNative(long rangeStart, long bytesToRead)
        {
            try
            {
                var request = new GetObjectRequest
                {
                    BucketName = BucketName,
                    Key = RemotePath,
                    ByteRange = new ByteRange(rangeStart, rangeStart + bytesToRead - 1)
                };
                using (var response = _client.GetObject(request))
                using (var data = new MemoryStream())
                {
                    response.ResponseStream.CopyTo(data);
                    return data.ToArray();
                }
            }
            catch (Exception ex) when (DiskShadowHelper.IsNetworkException(ex))
            {
                Logger.Warn($"Network exception reading S3 block at position {rangeStart} for {RemotePath}. " +
                            $"Operating in offline mode - will use cached data if available. Exception: {ex.GetType().Name} - {ex.Message}");
                return new byte[0];
            }
        }

        public IDiskShadow CreateFor(string remotePathExe, bool metadataOnly = false)
        {
            return new S3DiskShadow(FileCacheManager, _credentials, LocalPath, BucketName, remotePathExe, BlockSize, _region,
                LastModifiedTicks, _serviceUrl, MemCache.MaxSizeBytes / 1048576, metadataOnly);
        }

        /// <summary>The cached length, the block dictionary's size in FA1 mode, else the object's size.</summary>
        private long GetLength()
        {
            var key = HashKey + "_Length";
            var cachedLength = FileCacheManager.Get<long>(key).Result;
            if (cachedLength.HasValue)
            {
                return cachedLength.Value;
            }

            var length = FaOneMode
                ? BlockDictionary.TotalUncompressedSize.Value
                : _client.GetObjectMetadata(BucketName, RemotePath).ContentLength;
            Logger.Debug($"Remote S3 object: {BucketName}/{RemotePath} is {length} bytes in size.");
            FileCacheManager.Add(key, length);
            return length;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
