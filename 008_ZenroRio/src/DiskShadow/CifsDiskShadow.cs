/*
 * Serves reads of one file at a file-system path by opening it with FileStream for read-only,
 * shared access, and passes the block work to a BlockReader that calls back into
 * ReadRemoteDataNative for the bytes it needs. The constructor hashes the path into HashKey,
 * prepares a lazily opened stream, installs the block reader unless metadataOnly is set, and then
 * fixes RemoteSize through GetLength, which first checks a cached "<HashKey>_Length" entry. When a
 * stream read fails, the error is logged, the lazy stream is replaced so the next access reopens
 * the file, and an empty array is returned. Writes and cache clearing throw
 * NotImplementedException.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.WindowsAzure.Storage;
using Polly;
using log4net;
using System.Reflection;
using VirtFsService.Common.Caching;
using System.Security.Cryptography;
using Google;
using ZenroRio.Extensions;

namespace ZenroRio.DiskShadow
{
    public class CifsDiskShadow : IDiskShadow, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()
        .DeclaringType);
        public DiskShadowKinds Kind { get; } = DiskShadowKinds.Cifs;
        public BlockDictionary BlockDictionary { get; set; }
        public string LocalPath { get; }
        public string RemotePath { get; }
        public string BucketName { get; }
        /// <summary>
        /// SHA-256 hex digest of RemotePath. It is the prefix of this shadow's cache keys, such as
        /// the "_Length" entry, so two shadows of the same path share cached values.
        /// </summary>
        public string HashKey { get; set; }
        public long RemoteSize { get; }
        public long LastModifiedTicks { get; }
        public long BlockSize { get; private set; }
        /// <summary>
        /// Sized in megabytes by the constructor. CreateFor reads MaxSizeBytes back to size the
        /// copy's cache.
        /// </summary>
        public LFUCache MemCache { get; private set; }
        /// <summary>
        /// When true, GetLength takes the size from BlockDictionary instead of querying the file.
        /// It is not set by the constructor, so it only affects GetLength calls made after someone
        /// assigns it.
        /// </summary>
        public bool FaOneMode { get; set; }

        private IFileCacheManager _fileCacheManager;
        public IFileCacheManager FileCacheManager
        {
            get { return _fileCacheManager; }
            set { _fileCacheManager = value; }
        }

        public IBlockReader BlockReader { get; set; }

        /// <summary>
        /// Lazy, so the file is not opened until the first read touches Value. Each error path
        /// swaps in a fresh Lazy so that the following access opens a new handle.
        /// </summary>
        private Lazy<FileStream> _remoteStream;
        

        public CifsDiskShadow(
            IFileCacheManager cacheManager,
            string remotePath,
            string localPath,
            long   blockSize,
            long   lastModifiedTicks = 0,
            ulong  MemCacheSizeMb = 10,
            bool   metadataOnly = false)
        {
            // Fixed label for this kind. The composite shadow joins the BucketName of each backing
            // into its own.
            BucketName = "CIFS";
            BlockSize = blockSize;
            FileCacheManager = cacheManager;
            LocalPath = localPath;
            RemotePath = remotePath;
            // Must be set before GetLength runs below, because the cached-length key is built from
            // it.
            HashKey = DiskShadowHelper.CalculateHash(RemotePath);
            LastModifiedTicks = lastModifiedTicks;
            MemCache = new LFUCache(MemCacheSizeMb);

            Logger.Debug("Opening remote path CIFS: " + RemotePath + ".");

            // This will create a new cached stream.
            _remoteStream = new Lazy<FileStream>(() => new FileStream(RemotePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read));

            Logger.Debug("Lazy remote stream: " + RemotePath + " created successfully.");

            // With metadataOnly the block reader is not installed, so BlockReader stays unset
            // unless a caller assigns it. Read depends on it.
            if (!metadataOnly)
            {
                BlockReaderFactory.InitializeShadowBlockReader(this);
            }

            // Only exceptions that DiskShadowHelper classifies as network-related are handled
            // here. Others, such as a missing file, escape the constructor.
            try
            {
                RemoteSize = GetLength();
            }
            catch (Exception ex) when (DiskShadowHelper.IsNetworkException(ex))
            {
                Logger.Warn($"Network exception during CIFS disk shadow construction for {RemotePath}. " +
                            $"Operating in offline mode with cached data only. Exception: {ex.GetType().Name} - {ex.Message}");

                string lengthKey = HashKey + "_Length";
                // Blocks the constructor on the cache lookup. This is the same key that GetLength
                // checks and fills.
                long? cachedLength = FileCacheManager.Get<long>(lengthKey).Result;
                if (cachedLength.HasValue)
                {
                    Logger.Info($"Using cached RemoteSize {cachedLength.Value} for {RemotePath} in offline mode.");
                    RemoteSize = cachedLength.Value;
                }
                else
                {
                    Logger.Warn(
                        $"No cached RemoteSize available for {RemotePath}. " +
                        $"Setting to 0.");
                    // Construction still succeeds offline, with a size of zero.
                    RemoteSize = 0; // Unknown size while offline without cache
                }
            }
        }

        /// <summary>
        /// The BlockReader decides which blocks to fetch from FileCacheManager or through
        /// ReadRemoteDataNative, using HashKey, RemoteSize and BlockSize. This method only adjusts
        /// the error flag on what comes back.
        /// </summary>
        public ShadowIoResults Read(long position, int bytesToRead)
        {
            var results =
                BlockReader.ReadRemoteBlock(FileCacheManager,
                    ReadRemoteDataNative,
                    HashKey,
                    RemoteSize,
                    position,
                    bytesToRead,
                    BlockSize);
            
            // An empty result for a non-empty request counts as an error even if the reader did
            // not flag one. For example, asking for 4096 bytes and getting 0 sets ReadError;
            // asking for 0 bytes leaves it as reported.
            results.ReadError = results.ReadError || (results.Data.Length == 0 && bytesToRead != 0);
            return results;
        }

        public async Task<ShadowIoResults> ReadAsync(long position, int bytesToRead)
        {
            // Runs the blocking Read on a thread-pool thread; this class has no truly asynchronous
            // read.
            return await Task.Run(() => Read(position, bytesToRead));
        }

        public Task<ShadowIoResults> WriteAsync(byte[] writeBuffer, long position, int bytesToWrite)
        {
            throw new NotImplementedException();
        }

        public byte[] ReadRemoteDataNative(long rangeStart, long bytesToRead)
        {
            Logger.Debug("Reading remote block for path: " + RemotePath + ". To Read: " + bytesToRead + ".");
            // The buffer is the full requested length and is never trimmed. If the file ends
            // first, the tail stays zero. For example, with a 10,000-byte file, rangeStart 8192
            // and bytesToRead 4096, only 1808 bytes are read and the last 2288 are zero.
            var data = new byte[bytesToRead];

            try
            {
                _remoteStream.Value.Seek(rangeStart, SeekOrigin.Begin);
                var position = 0;
                var remaining = data.Length;
                // Stream.Read may return fewer bytes than asked for, so the loop keeps going until
                // the buffer is full or Read returns 0 at end of file.
                while (remaining > 0)
                {
                    var read = _remoteStream.Value.Read(data, position, remaining);
                    if (read == 0) break;
                    position += read;
                    remaining -= read;
                }
            }
            catch (IOException exception)
            {
                // This one HResult is handled by reopening the file and retrying the read once. An
                // exception raised during the retry is not caught here and propagates to the
                // caller.
                if (exception.HResult == -2147024890)
                {
                    Logger.Warn("Detected closed handle for file: " + RemotePath + ". Attempting to re-open the file.");
                    // Reading Value on the new Lazy just below opens the new handle immediately.
                    _remoteStream = new Lazy<FileStream>(() => new FileStream(RemotePath,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.Read));
                    Logger.Info("Opened the remote file again.");
                    _remoteStream.Value.Seek(rangeStart, SeekOrigin.Begin);
                    var position = 0;
                    var remaining = data.Length;
                    while (remaining > 0)
                    {
                        var read = _remoteStream.Value.Read(data, position, remaining);
                        if (read == 0) break;
                        position += read;
                        remaining -= read;
                    }
                }
                else if (DiskShadowHelper.IsNetworkException(exception))
                {
                    Logger.Warn(
                        $"Network I/O exception reading CIFS block at position {rangeStart} for {RemotePath}. " +
                        $"Operating in offline mode - will use cached data if available. " +
                        $"Exception: {exception.GetType().Name} - {exception.Message}");
                    _remoteStream = new Lazy<FileStream>(() => new FileStream(RemotePath,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.Read));
                    return new byte[] {}; // Return empty so caller can fallback to cache
                }
                else
                {
                    Logger.Error($"I/O exception reading from file: {RemotePath}. Error: {exception}. " +
                                 $"HResult: {exception.HResult}.");
                    // Any other I/O error also resets the stream and returns empty, so callers
                    // cannot tell it apart from a network failure except through the log.
                    _remoteStream = new Lazy<FileStream>(() => new FileStream(RemotePath,
                        FileMode.Open,
                        FileAccess.Read,
                        FileShare.Read));
                    return new byte[] {}; // Return empty so caller can fallback to cache
                }
            }
            catch (Exception ex) when (DiskShadowHelper.IsNetworkException(ex))
            {
                Logger.Warn(
                    $"Network exception reading CIFS block at position {rangeStart} for {RemotePath}. " +
                    $"Operating in offline mode - will use cached data if available. " +
                    $"Exception: {ex.GetType().Name} - {ex.Message}");
                _remoteStream = new Lazy<FileStream>(() => new FileStream(RemotePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read));
                return new byte[] {}; // Return empty so caller can fallback to cache
            }
            catch (Exception ex)
            {
                Logger.Error($"Error reading remote disk at position {rangeStart} for {RemotePath}. " +
                             $"Error: {ex}. Reconstructing remote stream.");
                _remoteStream = new Lazy<FileStream>(() => new FileStream(RemotePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read));
                return new byte[] {}; // Return empty so caller can fallback to cache
            }
            // Reached after a normal read or after the one-time retry.
            return data;
        }

        /// <summary>
        /// Builds a shadow for another path that shares this one's cache manager, local path, block
        /// size and last-modified ticks.
        /// </summary>
        public IDiskShadow CreateFor(string remotePathExe,
            bool metadataOnly = false)
        {
            return new CifsDiskShadow(
                FileCacheManager,
                remotePathExe,
                LocalPath,
                BlockSize,
                LastModifiedTicks,
                MemCache.MaxSizeBytes / Convert.ToUInt64(1048576.0),
                metadataOnly);
        }

        public void ClearCache()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Looks in order at the cached length, then BlockDictionary in FaOneMode, then FileInfo on
        /// the path. Both computed results are written to the cache, so a later shadow for the same
        /// path skips the file query.
        /// </summary>
        private long GetLength()
        {
            var key = HashKey + "_Length";
            var currentLengthTask = FileCacheManager.Get<long>(key);
            // Blocks synchronously. GetLength is called from the constructor, so this is not
            // awaitable.
            currentLengthTask.Wait();
            var cachedLength = currentLengthTask.Result;
            if (cachedLength != null)
            {
                Logger.Debug($"Got cached length back. Type: {cachedLength.GetType()} v: {cachedLength}.");
                return (long) cachedLength;
            }

            if (FaOneMode)
            {
                // BlockDictionary must already be assigned for this branch, or the property access
                // fails.
                var fileSizeNfs = BlockDictionary.TotalUncompressedSize;
                FileCacheManager.Add(key, (long) fileSizeNfs);
                return (long) fileSizeNfs;
            }

            try
            {
                var fileInfo = new FileInfo(RemotePath);
                // A missing file makes FileInfo.Length throw FileNotFoundException. That is not in
                // the network list, so it is not caught below.
                FileCacheManager.Add(key, fileInfo.Length);

                return fileInfo.Length;
            }
            catch (Exception exception) when (DiskShadowHelper.IsNetworkException(exception))
            {
                Logger.Warn($"Network exception while getting CIFS file info for {RemotePath}. " +
                            $"Operating in offline mode. Cached length will be used if available. " +
                            $"Exception: {exception.GetType().Name} - {exception.Message}");

                // If we have a cached length, use it
                if (cachedLength != null)
                {
                    return (long) cachedLength;
                }

                // Otherwise, we don't know the file size - return 0 and let reads handle it
                // The disk shadow will return empty data and callers should check cache
                Logger.Warn($"No cached length available for {RemotePath}. Returning 0. " +
                           $"Reads will rely entirely on cache.");
                // Zero marks the size as unknown, the same way the constructor does when no cached
                // length exists.
                return 0;
            }
        }

        #region IDisposable

        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The managed stream is released only when disposing is true; the finalizer path touches
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_remoteStream != null)
                {
                    Logger.Debug("Closing remote stream for path: " + RemotePath + ".");
                    try
                    {
                        // Reading Value creates the stream if no read has done so yet, so an open
                        // failure can surface here. It is logged and not rethrown.
                        _remoteStream.Value?.Dispose();
                    }
                    catch (Exception exception)
                    {
                        Logger.Error($"Failed to dispose of remote stream. Error: {exception}");
                    }
                }
            }

            _disposed = true;
        }

        #endregion
    }
}
