/*
 * Declares the contracts of the disk shadow layer and the plain data classes passed between them.
 * IFileCacheManager covers the block and scalar cache plus pre-cache jobs, and IDiskShadow a
 * remote object read as a block device. ShadowIoResults carries one read's outcome, which the
 * pre-cache loop judges by ReadError, Eof and Data. PreCacheModel records a pre-cache job's
 * progress and is shared between retries of that job.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Threading.Tasks;
using log4net;
using VirtFsService.Common.Caching;

namespace ZenroRio.DiskShadow;

public interface IFileCacheManager
{
    FileCache Cache { get; set; }

    public ulong RateLimitKbps { get; set; }

    public TimeSpan AccessTimeout { get; set; }

    public bool CheckShadowCache(IDiskShadow inputShadow);

    public string StartPreCache(IDiskShadow shadow, List<ulong> offsets, bool limitBandwidth = true);

    public void Add<T>(string key, T item) where T : struct;

    public void Add(string key, byte[] item);

    public byte[] GetBytes(IDiskShadow shadow, string key, long offset, int bytesToRead, out byte[] sourceBuffer);

    public Task<byte[]> Get(string key);

    public Task<T?> Get<T>(string key) where T : struct;

    public PreCacheModel GetCacheModel(string jobID);

    public List<PreCacheModel> GetCacheModels();
}

/// <summary>
/// HashKey prefixes every cache key of a shadow, which is what cache clearing matches on; BlockSize
/// sets both the block index in those keys and the bytes charged per read when throttling.
/// </summary>
public interface IDiskShadow
{
    public string BucketName { get; }
    public string HashKey { get; }

    public DiskShadowKinds Kind { get; }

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

    public void ClearCache();

    public ShadowIoResults Read(long position, int bytesToRead);

    public Task<ShadowIoResults> ReadAsync(long position, int bytesToRead);

    public Task<ShadowIoResults> WriteAsync(byte[] writeBuffer, long position, int bytesToWrite);

    public IDiskShadow CreateFor(string remotePathExe, bool metadataOnly = false);
}

public class BlockBufferItem
{
    public string BlockKey { get; set; }

    public byte[] Data { get; set; }
}

public class ShadowIoResults
{
    public IDiskShadow Shadow { get; set; }

    public byte[] Data { get; set; }

    public bool Eof { get; set; }

    public long ReadCount { get; set; }

    public long WriteCount { get; set; }

    public bool ReadError { get; set; }

    public string KeyHash { get; set; }

    public string CacheKey { get; set; }

    public byte[] CachedBuffer { get; set; }
}

/// <summary>
/// Offsets holds the list given to the job's first pass. Retries reuse this model, and
/// CompletedOffsets, kept across attempts, decides which offsets still need reading.
/// </summary>
public class PreCacheModel
{
    public IDiskShadow DiskShadow { get; set; }

    public List<ulong> Offsets { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public bool Running { get; set; }

    public List<ulong> CompletedOffsets { get; set; }

    public string JobId { get; set; }

    public bool Errors { get; set; }

    /// <summary>
    /// Starts as an empty list, so error messages from the pre-cache loop are recorded unless it is
    /// set to null.
    /// </summary>
    public List<string> ErrorMessages { get; set; } = new();
}
