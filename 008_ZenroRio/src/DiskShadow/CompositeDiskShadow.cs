/*
 * Presents several backing shadows of the same file as one, sending each read or write to the
 * first backing in Backings that has not yet failed. The constructor requires at least one backing
 * and checks that every backing reports the same RemoteSize and LastModifiedTicks. It then joins
 * their names and hash keys, and calls UpdateOrder, which times a one-block read from each
 * backing, drops those that throw, and reorders Backings fastest first. A backing that throws
 * during later I/O is recorded in _failedIoShadows and skipped by GetShadow. When none remain, the
 * operation throws ZenroRioException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using log4net;
using ZenroRio.Exceptions;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using Polly;
using VirtFsService.Common.Caching;

namespace ZenroRio.DiskShadow
{
    public class CompositeDiskShadow : IDiskShadow
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()
            .DeclaringType);

        /// <summary>
        /// Serializes UpdateOrder calls. GetShadow does not take this lock; it reads whichever list
        /// Backings points to at that moment.
        /// </summary>
        private readonly object _orderLock = new object();
        /// <summary>
        /// Used as a set of backings that have thrown. Nothing in this class removes an entry, so a
        /// backing that fails once stays skipped for the life of this instance.
        /// </summary>
        private ConcurrentDictionary<IDiskShadow, IDiskShadow> _failedIoShadows = new ConcurrentDictionary<IDiskShadow, IDiskShadow>();
        
        public List<IDiskShadow> Backings { get; set; } = new List<IDiskShadow>();

        public CompositeDiskShadow(
            IFileCacheManager cacheManager,
            string localPath,
            List<IDiskShadow> backingList,
            long blockSize,
            ulong MemCacheSizeMb)
        {
            Logger.Debug($"Composite disk shadow initializing. Backing count: {backingList.Count}.");
            FileCacheManager = cacheManager;
            // Null names become empty strings, so three backings with one null name give something
            // like "CIFS,,bucketA".
            BucketName = string.Join(",", backingList.Select(b => b.BucketName ?? ""));
            BlockSize = blockSize;
            MemCache = new LFUCache(MemCacheSizeMb);
            Backings = backingList;

            // The factory can pass an empty list when every backing spec failed to construct, and
            // that ends here with an exception.
            if (!Backings.Any() || Backings.Count < 1)
            {
                throw new ZenroRioException(
                    "Cannot create a composite disk shadow with fewer than (1) backings specified.");
            }

            RemotePath = string.Join(",", Backings.Select(b => b.RemotePath ?? ""));
            LocalPath = localPath;
            Kind = DiskShadowKinds.Composite;
            // The first backing is the reference value that every other backing is compared
            // against below.
            RemoteSize = Backings.First().RemoteSize;
            LastModifiedTicks = Backings.First().LastModifiedTicks;

            // Ensure all backing files are the same size.
            foreach (var backing in Backings)
            {
                if (backing.RemoteSize != RemoteSize)
                    throw new ZenroRioException($"File sizes for all" +
                                                    $" remote disks must match exactly. " +
                                                    $"[{backing.Kind}][{backing.RemotePath}] size: {backing.RemoteSize} is different.");
                if (backing.LastModifiedTicks != LastModifiedTicks)
                    throw new ZenroRioException($"Last modified ticks for all" +
                                                    $" remote disks must match exactly. " +
                                                    $"[{backing.Kind}][{backing.RemotePath}] size: {backing.LastModifiedTicks} is different.");
            }

            // Joined in the original list order, before UpdateOrder reorders the backings.
            HashKey = string.Join(",", backingList.Select(b => b.HashKey));

            // Performs real reads against every backing during construction, so building a
            // composite costs one block read per backing.
            UpdateOrder();
        }

        public IBlockReader BlockReader { get; set; }
        public IFileCacheManager FileCacheManager { get; set; }

        public string BucketName { get; }
        public string HashKey { get; }
        public DiskShadowKinds Kind { get; }
        public string LocalPath { get; }
        public string RemotePath { get; }
        public long RemoteSize { get; }
        public long LastModifiedTicks { get; }
        public long BlockSize { get; }
        public LFUCache MemCache { get; private set; }
        public bool FaOneMode { get; set; }
        public BlockDictionary BlockDictionary { get; set; }
        public void ClearCache()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each failed attempt adds the backing to the failed set, so GetShadow returns a different
        /// one next time. The loop therefore ends after at most one pass per backing, either with a
        /// result or with an exception. Only thrown exceptions cause failover; a result whose
        /// ReadError is set is returned as is.
        /// </summary>
        public ShadowIoResults Read(long position, int bytesToRead)
        {
            IDiskShadow readSelector;
            ShadowIoResults retVal;

            while (true)
            {
                readSelector = GetShadow();

                if (readSelector == null)
                {
                    throw new ZenroRioException(
                        $"Could not find any available disk shadow which could handle I/O operation. Unable to proceed.");
                }

                try
                {
                    Logger.Debug(
                        $"Reading from composite backing: [{readSelector.Kind}] [{readSelector.RemotePath}].");
                    retVal = readSelector.Read(position, bytesToRead);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to read from backing: [{readSelector.Kind}] [{readSelector.RemotePath}]. Error: {ex}");
                    _failedIoShadows.TryAdd(readSelector, readSelector);
                    Logger.Info($"Retrying read i/o operation with another backing after failure was recorded.");
                    continue;
                }

                break;
            }

            return retVal;
        }

        /// <summary>
        /// Same failover as Read, but through each backing's ReadAsync. The error log here omits
        /// the exception details.
        /// </summary>
        public async Task<ShadowIoResults> ReadAsync(long position, int bytesToRead)
        {
            IDiskShadow readSelector;
            ShadowIoResults retVal;

            while (true)
            {
                readSelector = GetShadow();
                if (readSelector == null)
                {
                    throw new ZenroRioException(
                        $"Could not find any available disk shadow which could handle I/O operation. Unable to proceed.");
                }

                try
                {
                    Logger.Debug(
                        $"Reading from composite backing: [{readSelector.Kind}] [{readSelector.RemotePath}].");
                    retVal = await readSelector.ReadAsync(position, bytesToRead);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to read from backing: [{readSelector.Kind}] [{readSelector.RemotePath}].");
                    
                    _failedIoShadows.TryAdd(readSelector, readSelector);
                    Logger.Info($"Retrying read i/o operation with another backing after failure was recorded.");
                    continue;
                }

                break;
            }


            return retVal;
        }

        /// <summary>
        /// Times a read of the first block from each backing and rebuilds Backings in order of
        /// elapsed time. A backing whose test read throws is left out of the new list.
        /// </summary>
        public void UpdateOrder()
        {
            lock (_orderLock)
            {
                var backingTimings = new List<Tuple<IDiskShadow, TimeSpan>>();
                foreach (var backingToTest in Backings)
                {
                    var backingWatch = new Stopwatch();
                    backingWatch.Start();
                    Logger.Debug(
                        $"Testing remote latency for backing: [{backingToTest.Kind}] [{backingToTest.BucketName}] [{backingToTest.RemotePath}].");
                    // The test reads one block from offset 0, with the length taken from the same
                    // setting the factory uses as its default block size.
                    var testLength = Properties.Settings.Default.DiskShadowBlockSizeBytes;
                    // The key is HashKey followed by offset 0 and the length; with a length of
                    // 4096 it is "<HashKey>04096". A cached entry under this key is removed so the
                    // timed read is not served from it.
                    var blockCacheKey =
                        $"{backingToTest.HashKey}{(long) 0}{testLength}";
                    var originalValue = FileCacheManager.Cache.Get(blockCacheKey);
                    if (originalValue != null)
                    {
                        Logger.Debug($"Clearing existing block cache temporarily to ensure speed test is accurate.");
                        FileCacheManager.Cache.Remove(blockCacheKey);
                    }

                    try
                    {

                        // Wait wraps a failure from the task in AggregateException, which is why
                        // that is the type caught.
                        backingToTest.ReadAsync(0,
                            testLength).Wait();
                    }
                    catch (AggregateException ex)
                    {

                        Logger.Error($"Exception caught while testing " +
                                     $"read speed for backing: [{backingToTest.Kind}] [{backingToTest.RemotePath}]. Error: {ex}. " +
                                     $"This backing will not be included in composite disk shadow.");
                        // The removed value is restored only if the failed read left nothing under
                        // the key. After a successful read, whatever that read cached stays in
                        // place of the original.
                        if (FileCacheManager.Cache[blockCacheKey] == null && originalValue != null)
                        {
                            Logger.Debug($"Readding existing cache value to cache after test error.");
                            FileCacheManager.Cache[blockCacheKey] = originalValue;
                        }

                        continue;
                    }

                    // The timing starts before the cache lookup and removal, so those steps are
                    // included in the elapsed time.
                    backingWatch.Stop();
                    Logger.Debug($"Elapsed time to read a block: {backingWatch.Elapsed.TotalSeconds} seconds.");
                    backingTimings.Add(new Tuple<IDiskShadow, TimeSpan>(backingToTest, backingWatch.Elapsed));
                }

                // Backings has not been replaced at this point, so this checks the original list.
                // If every backing fails the test, Backings ends up empty after the assignment below,
                // and later calls to GetShadow return null.
                if (Backings.Count < 1)
                {
                    throw new ZenroRioException(
                        $"After performance testing there are no longer any backings left. Unable to proceed.");
                }

                // OrderBy is stable, so equal timings keep their original order. For example, if A
                // takes 0.8s, B takes 0.2s and C fails, the new order is [B, A].
                var orderedTimings = backingTimings.OrderBy(tuple => tuple.Item2);
                // A new list is built and then assigned, so the list passed in is left untouched.
                var orderedBackings = new List<IDiskShadow>();
                foreach (var timingPair in orderedTimings)
                {
                    Logger.Debug(
                        $"Adding backing: [{timingPair.Item1.Kind}] " +
                        $"[{timingPair.Item1.RemotePath}] in position: [{orderedBackings.Count}].");
                    orderedBackings.Add(timingPair.Item1);
                }
                // Swapping the reference leaves any loop already iterating over the old list
                // unaffected.
                Backings = orderedBackings;
   
            }
        }

        /// <summary>
        /// Uses the same failover loop as Read. A backing whose WriteAsync throws, as
        /// CifsDiskShadow's does, goes into the same failed set that reads consult, so later reads
        /// skip it too.
        /// </summary>
        public async Task<ShadowIoResults> WriteAsync(byte[] writeBuffer, long position, int bytesToWrite)
        {
            IDiskShadow readSelector;
            ShadowIoResults retVal;

            while (true)
            {
                readSelector = GetShadow();
                if (readSelector == null)
                {
                    throw new ZenroRioException(
                        $"Could not find any available disk shadow which could handle I/O operation. Unable to proceed.");
                }

                try
                {
                    retVal = await readSelector.WriteAsync(writeBuffer, position, bytesToWrite);
                }
                catch (Exception e)
                {
                    Logger.Error($"Failed to write to backing: [{readSelector.Kind}] [{readSelector.RemotePath}]. " +
                    $"Failing over to other backing if present. Error: {e}");
                    _failedIoShadows.TryAdd(readSelector, readSelector);

                    continue;
                }

                break;
            }

            return retVal;
        }

        public IDiskShadow CreateFor(string remotePathExe, bool metadataOnly = false)
        {
            // Creates each backing for remotePathExe, and the copy runs its own speed test on them.
            return new CompositeDiskShadow(FileCacheManager, LocalPath,
                Backings.Select(b => b.CreateFor(remotePathExe, metadataOnly)).ToList(), BlockSize,
                MemCache.MaxSizeBytes / Convert.ToUInt64(1048576.0));
        }

        /// <summary>
        /// Returns the first backing in the current order that has not failed, or null when all
        /// have failed or the list is empty.
        /// </summary>
        private IDiskShadow GetShadow()
        {
            foreach (IDiskShadow backing in Backings)
            {
                _failedIoShadows.TryGetValue(backing, out IDiskShadow failedIoShadow);
                if (failedIoShadow == null)
                {
                    return backing;
                }
            }

            return null;
        }

        public byte[] ReadRemoteDataNative(long rangeStart, long bytesToRead)
        {
            throw new NotImplementedException();
        }
    }
}
