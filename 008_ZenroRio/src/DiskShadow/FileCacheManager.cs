/*
 * Stores and fetches byte blocks and small numeric values in a disk-backed FileCache, decides
 * whether a disk shadow's cached blocks are stale, and fills that cache in the background.
 * CheckShadowCache compares the shadow's last-modified ticks with a value saved under a
 * "_LastModified" key. On a mismatch it clears every entry with the shadow's hash prefix, and it
 * saves the new ticks afterward. StartPreCache returns a job id at once and runs
 * PreCacheDiskShadow under an endless retry policy. Each attempt reads uncached block offsets
 * through the shadow and records the completed ones in a per-job PreCacheModel, so later attempts
 * skip them; Throttle and Reset can limit the rate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using ZenroRio.Properties;
using Microsoft.Extensions.Caching.Memory;
using NonBlocking;
using Polly;

namespace ZenroRio.DiskShadow;

public class FileCacheManager : IFileCacheManager
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Block size used only by the static GetKey; PreCacheDiskShadow builds its keys from each
    /// shadow's own BlockSize instead.
    /// </summary>
    private static readonly int BLOCK_SIZE =
        Settings.Default.DiskShadowBlockSizeBytes;

    private readonly FileOptions FILE_FLAG_NO_BUFFERING = (FileOptions)0x20000000;

    /// <summary>
    /// Pre-cache jobs keyed by job id, compared case-insensitively. Entries are added but not
    /// removed here, so GetCacheModels also reports finished and failed jobs, and a retried job
    /// finds its earlier progress in this dictionary.
    /// </summary>
    private readonly ConcurrentDictionary<string, PreCacheModel> _cacheJobs =
        new(StringComparer.OrdinalIgnoreCase);

    public FileCache Cache { get; set; } =
        new(Settings.Default.DiskShadowCachePath,
            limitCacheSize: false,
            cleanInterval: TimeSpan.FromMinutes(Settings.Default.DiskShadowCacheCleanIntervalMinutes),
            maxSizeBytes: Settings.Default.DiskShadowBlockCacheSizeMib);

    public ulong RateLimitKbps { get; set; }

    public TimeSpan AccessTimeout { get; set; }

    /// <summary>
    /// Widens any numeric struct to a long and stores its 8 bytes, which Get&lt;T&gt; reverses.
    /// Convert.ChangeType throws for values outside the long range, e.g. a ulong above
    /// long.MaxValue.
    /// </summary>
    public void Add<T>(string key, T item)
        where T : struct
    {
        var convertedItem = (long)Convert.ChangeType(item, typeof(long));
        Add(key, BitConverter.GetBytes(convertedItem));
    }

    /// <summary>
    /// Every entry, block or scalar, expires a configured number of days after it is written.
    /// </summary>
    public void Add(string key, byte[] item)
    {
        Cache.Set(
            key,
            item,
            new CacheItemPolicy { AbsoluteExpiration = DateTime.UtcNow.AddDays(Settings.Default.DiskShadowCacheExpirationDays) }
        );
    }

    /// <summary>
    /// Returns a slice of a stored entry, or null when the key is absent. The shadow argument is
    /// not consulted, and sourceBuffer is always null here.
    /// </summary>
    public byte[] GetBytes(IDiskShadow shadow, string key, long offset, int bytesToRead, out byte[] sourceBuffer)
    {
        sourceBuffer = null;
        if (!Cache.Contains(key))
            return null;

        var result = Cache.GetBytes(key, offset, bytesToRead);
        return result;
    }


    /// <summary>
    /// Runs the blocking cache read on the thread pool. The result is null when the key is missing
    /// or its entry is not a byte array, since the as cast yields null.
    /// </summary>
    public async Task<byte[]> Get(string key)
    {
        var buffer = Array.Empty<byte>();

        await Task.Run(() =>
        {
            buffer = Cache.Get(key, true) as byte[];
            return Task.CompletedTask;
        });

        return buffer;
    }

    /// <summary>
    /// Reads back a value written by Add&lt;T&gt;: the first 8 bytes form an Int64 that is
    /// converted to T. Returns null both when the key is absent and when the entry isn't a byte
    /// array.
    /// </summary>
    public async Task<T?> Get<T>(string key)
        where T : struct
    {
        if (!Cache.Contains(key))
            return null;

        var bytes = await Get(key);

        if (bytes is null)
            return null;

        var rawItem = BitConverter.ToInt64(bytes, 0);
        return (T)Convert.ChangeType(rawItem, typeof(T));
    }

    /// <summary>
    /// Returns true when the ticks are unknown (0) or match the saved value, and false after a
    /// mismatch has cleared the shadow's entries. It blocks on the async Get&lt;long&gt;, so
    /// callers wait for the disk read. When the ticks are known, the current value is saved after
    /// any clearing, so the clear cannot remove it.
    /// </summary>
    public bool CheckShadowCache(IDiskShadow inputShadow)
    {
        // clear local block cache if disk has been modified since last dismount
        var modified = false;

        if (inputShadow.LastModifiedTicks == 0)
        {
            Logger.Debug(
                "Input ticks was 0, unable to determine if modifications have happened to disk. If issues arise, manually clear cache at: " +
                Settings.Default.DiskShadowCachePath);
            return true;
        }

        Logger.Debug(
            $"Checking local cache for modifications for shadow: [{inputShadow.Kind}] [{inputShadow.LocalPath}].");
        // check for modifications
        var cacheKey = inputShadow.HashKey + "_LastModified";

        // AWS compressed images have multiple keys, we need to check for this scenario
        if (inputShadow.HashKey.Contains(","))
        {
            Logger.Debug("Detected composite hash key. Determining if cache manager has last modified for any of them.");
            // ensure we are comparing the first key (the container key) that will exist
            var keys = inputShadow.HashKey.Split(',');
            cacheKey = keys[0] + "_LastModified";
            foreach (var key in keys)
                if (Cache[key + "_LastModified"] != null)
                {
                    Logger.Debug($"Found existing key in cache. Will use: {key} has cache check key.");
                    cacheKey = key + "_LastModified";
                    break;
                }
        }

        Logger.Debug($"Checking for key: {cacheKey} in cache.");
        var task = Get<long>(cacheKey);
        task.Wait();
        var cachedLength = task.Result;
        // A missing entry leaves -1, which differs from the input ticks unless they are also -1,
        // so the cache is cleared.
        var cachedTicks = -1L;
        if (cachedLength is not null)
        {
            cachedTicks = cachedLength.Value;
            Logger.Debug($"Found cached value: {cachedTicks}");
        }
        else
        {
            Logger.Debug("No cached length value found.");
        }


        Logger.Debug($"Got cache val type: [{cachedTicks.GetType()}] value: [{cachedTicks}].");
        if (cachedTicks != inputShadow.LastModifiedTicks)
            //clear the cache
            ClearShadowCache(inputShadow);
        else
        {
            //do not clear the cache
            Logger.Debug("No modification detected. Last modified ticks match.");
            modified = true;
        }

        Logger.Debug($"Saving last modified ticks for later comparison. Value: [{inputShadow.LastModifiedTicks}].");
        Add(cacheKey, inputShadow.LastModifiedTicks);
        return modified;
    }

    /// <summary>
    /// Removes every entry whose key begins with the full HashKey string. For a non-composite key
    /// this covers both the block keys "&lt;hash&gt;-&lt;index&gt;-&lt;size&gt;" and the "_Length"
    /// and "_LastModified" scalars.
    /// </summary>
    private void ClearShadowCache(IDiskShadow inputShadow)
    {
        Logger.Debug(
            "Detected change in backing disk. Last modified ticks do not match. Clearing cache.");
        foreach (var key in Cache.GetKeys())
            if (key.StartsWith(inputShadow.HashKey))
                Cache.Remove(key, true);
    }


    /// <summary>
    /// Returns an empty string when there are no offsets. Otherwise it returns a new job id at once
    /// while the work continues on the thread pool; progress can be polled through GetCacheModel
    /// with that id.
    /// </summary>
    public string StartPreCache(IDiskShadow shadow, List<ulong> offsets, bool limitBandwidth = true)
    {
        if (offsets.Count == 0)
        {
            Logger.Debug("No offsets to precache.");
            return string.Empty;
        }

        var jobId = Guid.NewGuid().ToString();

        Logger.Debug(
            $"Starting pre-cache for shadow: [{shadow.Kind}] [{shadow.LocalPath}] with {offsets.Count} offsets. Rate limit.");

        // Retries without limit whenever an attempt throws or returns a model with Errors set.
        // Between attempts it waits a random 3 to 19 whole seconds, because Random.Next excludes
        // its upper bound.
        var policy = Policy.HandleResult<PreCacheModel>(s => s.Errors)
            .Or<Exception>()
            .WaitAndRetryForeverAsync(
                retryAttempt => TimeSpan.FromSeconds(new Random().Next(3, 20)),
                async (_, retryNumber, _) =>
                {
                    await Task.Run(() =>
                    {
                        Logger.Debug($"Retrying pre-cache job. Attempt: {retryNumber}.");
                    });
                });

        // start the job inside the retry policy so that if it fails, it will retry the job
        _ = Task.Run(() => _ = policy.ExecuteAsync(() =>
        {
            // refresh offsets if job had failed / exception at some point
            var localOffsets = new List<ulong>(offsets);
            // Each attempt starts from a sorted copy, so the caller's list is left in its own
            // order.
            localOffsets.Sort();
            Logger.Debug(
                $"Executing pre-cache attempt. Local path: {shadow.LocalPath}. Job ID: {jobId}. Limit bandwidth: {limitBandwidth}.");

            _cacheJobs.TryGetValue(jobId, out var job);

            if (job is not null)
            {
                Logger.Debug($"Found existing job: {jobId} in cached jobs collection. Updating offsets. Current offset count: {localOffsets.Count}. " +
                      $"Completed count: {job.CompletedOffsets.Count}.");
                job.CompletedOffsets.Sort();

                // On a retry, offsets already recorded as completed are dropped; e.g. {0, 4096,
                // 8192} with 0 completed leaves {4096, 8192}. Except also removes duplicates.
                localOffsets = localOffsets.Except(job.CompletedOffsets).ToList();
                Logger.Debug($"Updated offsets for job: {jobId}. New count: {localOffsets.Count}.");
            }

            // Runs synchronously inside the attempt, so the model returned below reflects the
            // finished pass, and its Errors flag decides whether the policy retries.
            PreCacheDiskShadow(shadow, localOffsets, jobId, limitBandwidth);

            if (job is null) _cacheJobs.TryGetValue(jobId, out job);

            if (job is null) Logger.Error($"Unexpectedly couldn't find job: {jobId} in cached jobs collection.");

            return Task.FromResult(job);
        }));

        return jobId;
    }

    /// <summary>
    /// Walks the offsets in order, skipping those whose block is already cached and reading the
    /// rest through the shadow. It stops at the first failed read and sets Errors, leaving
    /// CompletedOffsets as the resume point for the next attempt.
    /// </summary>
    private void PreCacheDiskShadow(IDiskShadow shadow, List<ulong> offsets, string jobId, bool limitBandwidth = true)
    {
        Logger.Info(
            $"Caching: {offsets.Count} offsets for shadow: [{shadow.Kind}] [{shadow.LocalPath}].");
        if (limitBandwidth)
            Logger.Info($"Limiting bandwidth to: {RateLimitKbps} Kbps.");
        else
            Logger.Info("Not limiting bandwidth for this job.");


        var pcm = new PreCacheModel
        {
            CompletedOffsets = new List<ulong>(),
            Offsets = offsets,
            DiskShadow = shadow,
            Running = true,
            StartTime = DateTime.Now,
            JobId = jobId
        };

        // A retry reuses the job's existing model, keeping its CompletedOffsets and Offsets and
        // resetting only the status fields; the freshly built pcm is then discarded.
        _cacheJobs.TryGetValue(pcm.JobId, out var cacheItem);

        if (cacheItem is not null)
        {
            Logger.Debug($"Found existing job: {pcm.JobId} in cached jobs collection. Updating.");
            pcm = cacheItem;
            pcm.Errors = false;
            pcm.EndTime = DateTime.MinValue;
            pcm.Running = true;
        }
        else
        {
            Logger.Debug($"Adding job: {pcm.JobId} to cached jobs collection.");
            var result = _cacheJobs.TryAdd(pcm.JobId, pcm);
            Logger.Debug($"Added job: {pcm.JobId} to cached jobs collection. Result: {result}.");

            if (!result)
            {
                Logger.Error($"Failed to add job: {pcm.JobId} to cached jobs collection.");
                return;
            }
        }

        // Throttle state: offset is the tick count at which the current rate window started, and
        // ms is the byte count charged to that window.
        var offset = (long)Environment.TickCount;
        long ms = 0;

        foreach (var curOffset in offsets)
        {
            Logger.Debug($"Caching offset: {curOffset} of file: {shadow.LocalPath}");
            var cacheKey = new StringBuilder(shadow.HashKey, shadow.HashKey.Length + 75);
            // Key layout matches GetKey but uses this shadow's block size. For example, HashKey
            // "abc", offset 5,000,000 and BlockSize 1,048,576 give block 4 and the key
            // "abc-00000000000000000004-0001048576".
            var curBufferPtr = (long)Math.Floor((decimal)curOffset / shadow.BlockSize);
            cacheKey.Append("-");
            cacheKey.Append(curBufferPtr.ToString().PadLeft(20, '0'));
            cacheKey.Append("-");
            cacheKey.Append(shadow.BlockSize.ToString().PadLeft(10, '0'));
            var key = cacheKey.ToString();
            try
            {
                // A cache hit is detected by reading one byte of the block. If that probe throws,
                // the error is logged and the block is read again below.
                if (Cache.GetBytes(key, offset: 0, count: 1) is not null)
                {
                    Logger.Debug($"Found block in cache: {key}. Skipping.");
                    // pc mark as done before continue of loop
                    pcm.CompletedOffsets.Add(curOffset);
                    continue;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Error getting block from cache. It may be corrupted. Key: {key}. Error: {e.Message}");
            }

            try
            {
                // Only one byte at the offset is requested; the returned data is not kept here,
                // only the outcome is checked.
                var res = shadow.Read((long)curOffset, 1);
                Logger.Debug(
                    $"Read result for offset: {curOffset}. Read error: {res?.ReadError}. EOF: {res?.Eof}. Data length: {res?.Data?.Length}.");
                // The read counts as failed when it reports an error before end of file or returns
                // empty data before end of file. A null result passes both tests and counts as
                // done.
                if (res?.ReadError == true && res?.Eof == false || res?.Eof == false && res is not null &&
                    res.Data?.Length == 0)
                {
                    Logger.Error($"Error reading block from disk. Offset: {curOffset}.");
                    pcm.ErrorMessages?.Add($"Error reading block from disk. Offset: {curOffset}.");
                    pcm.Errors = true;
                    break;
                }

                pcm.CompletedOffsets.Add(curOffset);

                // Each read is charged as a full block against RateLimitKbps * 1024 bytes per
                // second; a limit of 0 leaves the loop unthrottled.
                if (limitBandwidth)
                    Throttle((int)shadow.BlockSize, (long)RateLimitKbps * 1024, Environment.TickCount, ref offset,
                        ref ms);
            }
            catch (Exception e)
            {
                Logger.Error($"Error reading block from disk. Cache key: {key}. Offset: {curOffset}. Error: {e.Message}");
                pcm.Errors = true;
                pcm.ErrorMessages?.Add($"Error reading block key: {key}. Error: {e.Message}.");
                break;
            }
        }

        // Set whether the loop finished or broke on an error, so a poller can tell a failed
        // attempt waiting for retry from a running one.
        pcm.Running = false;
        pcm.EndTime = DateTime.Now;


        Logger.Info($"Cache process completed for shadow: [{shadow.LocalPath}].");
    }

    /// <summary>
    /// Retries opening the file every 50 ms while it throws IOException. With AccessTimeout at zero
    /// it waits indefinitely; otherwise it rethrows once the total sleep exceeds the timeout.
    /// lockfile selects FileShare.None instead of ReadWrite.
    /// </summary>
    private FileStream GetNoBufferStream(string path, FileMode mode, FileAccess access, bool lockfile = false)
    {
        FileStream fs = null;
        var ts = new TimeSpan(0, 0, 0, 0, 50);
        var totalBlockedTime = new TimeSpan();
        while (fs == null)
            try
            {
                if (lockfile)
                    fs = new FileStream(path, mode, access, FileShare.None, 8192, FILE_FLAG_NO_BUFFERING);
                else
                    fs = new FileStream(path, mode, access, FileShare.ReadWrite, 8192, FILE_FLAG_NO_BUFFERING);
            }
            catch (IOException e)
            {
                Thread.Sleep(ts);
                totalBlockedTime += ts;
                //check for timeout
                if (AccessTimeout.Ticks != 0 && totalBlockedTime > AccessTimeout)
                    throw e; //throw same exception
            }

        return fs;
    }

    /// <summary>
    /// Eviction callback that disposes cached Stream values; errors during disposal are logged, not
    /// thrown.
    /// </summary>
    private void StreamEvictionHandler(object key, object value, EvictionReason reason, object state)
    {
        if (Logger.IsDebugEnabled) Logger.Debug($"Stream cache entry with key: {key} evicted.");

        if (value is null)
            return;

        //dispose the stream object that is cached
        try
        {
            (value as Stream).Dispose();
        }
        catch (Exception e)
        {
            Logger.Error("Error when disposing cached input stream. " + e.Message);
        }
    }

    /// <summary>
    /// Same key layout as PreCacheDiskShadow but with the configured BLOCK_SIZE. With BLOCK_SIZE
    /// 65,536, position 200,000 falls in block 3 and yields
    /// "&lt;hash&gt;-00000000000000000003-0000065536".
    /// </summary>
    public static string GetKey(string hashKey, decimal curBufferPosition)
    {
        var curBufferPtr = (long)Math.Floor(curBufferPosition / BLOCK_SIZE);

        if (Logger.IsDebugEnabled)
            Logger.Debug($"Current buffer pointer: {curBufferPtr}. Current buffer position: {curBufferPosition}. Hash key used: {hashKey}.");

        var cacheKey = new StringBuilder(hashKey, hashKey.Length + 75);
        cacheKey.Append("-");
        cacheKey.Append(curBufferPtr.ToString().PadLeft(20, '0'));
        cacheKey.Append("-");
        cacheKey.Append(BLOCK_SIZE.ToString().PadLeft(10, '0'));
        return cacheKey.ToString();
    }

    /// <summary>
    /// Adds one buffer to the window's byte count and, if the rate so far exceeds the limit, sleeps
    /// long enough to bring it back down. Example: 1,048,576 bytes after 500 ms against 102,400
    /// bytes/s is a rate of 2,097,152, so it sleeps 1,048,576 * 1000 / 102,400 - 500 = 9,740 ms.
    /// </summary>
    protected void Throttle(int bufferSizeInBytes, long maximumBytesPerSecond, long currentMilliseconds,
        ref long startMilliseconds, ref long byteCount)
    {
        if (maximumBytesPerSecond <= 0 || bufferSizeInBytes <= 0)
            // maximumBytesPerSecond value of 0 means transfer is unthrottled
            return;

        byteCount += bufferSizeInBytes;

        var elapsedMilliseconds = currentMilliseconds - startMilliseconds;

        // An elapsed time of 0 skips the check, which also avoids dividing by zero.
        if (elapsedMilliseconds > 0 && byteCount * 1000 / elapsedMilliseconds > maximumBytesPerSecond)
        {
            var wakeElapsed = (int)(byteCount * 1000 / maximumBytesPerSecond - elapsedMilliseconds);

            if (wakeElapsed > 1)
            {
                try
                {
                    Thread.Sleep(wakeElapsed);
                }
                catch (ThreadAbortException)
                {
                }

                // Reset gets the tick count captured before sleeping, so the window restarts only
                // if more than a second had already passed before the sleep.
                Reset(currentMilliseconds, ref startMilliseconds, ref byteCount);
            }
        }
    }

    protected void Reset(long currentMilliseconds, ref long startMilliseconds, ref long byteCount)
    {
        var elapsedMilliseconds = currentMilliseconds - startMilliseconds;

        if (elapsedMilliseconds > 1000) // one second
        {
            byteCount = 0;
            startMilliseconds = currentMilliseconds;
        }
    }

    /// <summary>
    /// Returns null for an unknown job id.
    /// </summary>
    public PreCacheModel GetCacheModel(string jobID)
    {
        _cacheJobs.TryGetValue(jobID, out var mod);
        return mod;
    }

    /// <summary>
    /// Copies the current models into a new list; the models themselves are the same objects that
    /// running jobs keep updating.
    /// </summary>
    public List<PreCacheModel> GetCacheModels()
    {
        return _cacheJobs.Values.ToList();
    }
}
