/*
 * Reads an object in a Google Cloud Storage bucket as a read-only block device for the disk shadow
 * layer. The constructor builds a storage client from JSON credentials and derives HashKey from
 * the bucket name plus the object name. It then blocks until GetLength has found the object size,
 * first from the file cache under "<HashKey>_Length" and otherwise from the object's metadata.
 * Read passes ReadRemoteDataNative to the block reader together with HashKey, size and block size,
 * so the reader can call it to download byte ranges.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using log4net;
using VirtFsService.Common.Caching;
using LFUCache = VirtFsService.Common.Caching.LFUCache;

namespace ZenroRio.DiskShadow;

public class GoogleCloudDiskShadow : IDiskShadow
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly string _bucket;

    private readonly string _credentialJson;
    private readonly StorageClient _client;
    private readonly string _key;
    private readonly string _localPath;

    /// <summary>
    /// Construction blocks on GetLength, so it waits for a cache read and possibly a metadata
    /// request; RemoteSize is fixed from then on.
    /// </summary>
    public GoogleCloudDiskShadow(IFileCacheManager cacheManager, string credentialJson, string localPath, string bucketName, string remoteKey,
        long lastModifiedTicks, long blockSize, ulong MemCacheSizeMb)
    {
        BucketName = bucketName;
        BlockSize = blockSize;
        MemCache = new LFUCache(MemCacheSizeMb);
        // initialize client
        var credential = GoogleCredential.FromJson(credentialJson);
        _client = StorageClient.Create(credential);
        _credentialJson = credentialJson;
        _bucket = bucketName;
        _localPath = localPath;
        _key = bucketName + remoteKey;
        FileCacheManager = cacheManager;
        RemotePath = remoteKey;
        HashKey = DiskShadowHelper.CalculateHash(_key);
        LastModifiedTicks = lastModifiedTicks;
        BlockReaderFactory.InitializeShadowBlockReader(this);
        var getLengthTask = GetLength();
        getLengthTask.Wait();
        RemoteSize = getLengthTask.Result;
    }


    public string BucketName { get; }

    public string HashKey { get; }

    public DiskShadowKinds Kind => DiskShadowKinds.GoogleCloud;

    public IBlockReader BlockReader { get; set; }

    public IFileCacheManager FileCacheManager { get; set; }

    public string LocalPath => _localPath;

    public string RemotePath { get; }

    public long RemoteSize { get; }

    public long LastModifiedTicks { get; }

    public long BlockSize { get; }

    public LFUCache MemCache { get; private set; }

    public bool FaOneMode { get; set; }

    public BlockDictionary BlockDictionary { get; set; }

    /// <summary>
    /// Removes every file cache entry whose key starts with this shadow's HashKey, including its
    /// saved length.
    /// </summary>
    public void ClearCache()
    {
        var keys = FileCacheManager.Cache.GetKeys();

        foreach (var key in keys!)
            if (key.StartsWith(HashKey))
                FileCacheManager.Cache.Remove(key, false);
    }

    public ShadowIoResults Read(long position, int bytesToRead)
    {
        return BlockReader.ReadRemoteBlock(FileCacheManager, ReadRemoteDataNative, HashKey, RemoteSize, position, bytesToRead, BlockSize);
    }

    public async Task<ShadowIoResults> ReadAsync(long position, int bytesToRead)
    {
        return await Task.Run(() => Read(position, bytesToRead));
    }

    /// <summary>
    /// Downloads an inclusive byte range into a buffer of exactly bytesToRead bytes; e.g.
    /// rangeStart 1,048,576 and bytesToRead 1,048,576 request bytes 1,048,576 to 2,097,151. If
    /// fewer bytes arrive, the tail of the array stays zero.
    /// </summary>
    public byte[] ReadRemoteDataNative(long rangeStart, long bytesToRead)
    {
        var bytes = new byte[bytesToRead];
        var stream = new MemoryStream(bytes);
        _client.DownloadObject(_bucket, RemotePath, stream, new DownloadObjectOptions
        {
            Range = new RangeHeaderValue(rangeStart, rangeStart + bytesToRead - 1)
        });
        return bytes;
    }

    /// <summary>
    /// The shadow is read-only; writes always throw.
    /// </summary>
    public Task<ShadowIoResults> WriteAsync(byte[] writeBuffer, long position, int bytesToWrite)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Builds a shadow for another object in the same bucket, reusing the credentials, local path,
    /// ticks and block size. The memory cache size is converted from bytes back to MiB, so
    /// 268,435,456 bytes gives 256.
    /// </summary>
    public IDiskShadow CreateFor(string remotePathExe, bool metadataOnly = false)
    {
        return new GoogleCloudDiskShadow(FileCacheManager, _credentialJson, LocalPath, BucketName, remotePathExe, LastModifiedTicks, BlockSize, MemCache.MaxSizeBytes / 1048576);
    }

    private string GetCacheKey(long position, int bytesToRead)
    {
        return $"{HashKey}{position}{bytesToRead}";
    }

    /// <summary>
    /// Returns the size from the cache when present; otherwise it fetches the object's metadata and
    /// caches its size. If the metadata has no size it returns 0, and that 0 is not cached.
    /// </summary>
    private async Task<long> GetLength()
    {
        var cachedLengthKey = HashKey + "_Length";

        // try cache first
        var checkCache = await FileCacheManager.Get<ulong>(cachedLengthKey);

        if (checkCache is not null)
        {
            Logger.Debug($"Got cached length back. Type: {checkCache.GetType()}.");
            if (checkCache is not null)
            {
                var val = checkCache.GetValueOrDefault();
                Logger.Debug($"Returning cached length value: {val}.");
                return (long)val;
            }
        }

        if (FaOneMode)
        {
            FileCacheManager.Add(cachedLengthKey, BlockDictionary.TotalUncompressedSize!.Value);
            return BlockDictionary.TotalUncompressedSize!.Value;
        }
        
        var objHeader = _client.GetObject(_bucket, RemotePath);
        if (objHeader.Size.HasValue)
        {
            var length = objHeader.Size.Value;
            Logger.Debug($"Remote object: {_key}. Content-Length: {length}");
            FileCacheManager.Add(cachedLengthKey, length);
            return (long)length;
        }

        return 0;
    }
}
