/*
 * Serves the Sentinel gRPC calls for pre-caching disk shadows. A cache request is matched by local
 * path to a shadow from the disk shadow manager. It is then turned into a list of offsets and
 * handed to the file cache manager, which returns a job ID. The job-info calls later read that
 * job's model back from the same cache manager to report progress. Rate limits are written
 * straight onto the cache manager, shadow cache statistics come from each shadow's memory cache,
 * and every call returns an already completed task.
 */
using Google.Protobuf;
using ZenroRio.DiskShadow;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sentinel.Proto;
using CacheBlocksReply = Sentinel.Proto.CacheBlocksReply;
using CacheBlocksRequest = Sentinel.Proto.CacheBlocksRequest;

namespace ZenroRio.Grpc
{
    public class SentinelService : Sentinel.Proto.Sentinel.SentinelBase
    {
        private readonly IDiskShadowManager _diskShadowManager;
        private readonly IFileCacheManager _cacheManager;
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SentinelService(IDiskShadowManager manager, IFileCacheManager cacheManager)
        {
            _diskShadowManager = manager;
            _cacheManager = cacheManager;
        }

        public override Task<CacheBlocksReply> CacheBlocks(CacheBlocksRequest request, global::Grpc.Core.ServerCallContext context)
        {
            Logger.Info("Got cache request: " + JsonConvert.SerializeObject(request));
            // The first shadow whose local path matches, ignoring case, is used.
            var shadow = _diskShadowManager.List().FirstOrDefault(s =>
                s.LocalPath.Equals(request.LocalPath, StringComparison.OrdinalIgnoreCase));

            // An unknown path is reported in the reply with Error set rather than thrown.
            if (shadow == null)
            {
                Logger.Warn("No disk shadow found for local path: " + request.LocalPath);
                return Task.FromResult(new CacheBlocksReply
                {
                    Error = true,
                    ErrorMessage = "No disk shadow found for local path: " + request.LocalPath
                });
            }
            
            Logger.Debug($"Found shadow with local path: {shadow.LocalPath} to perform cache operation for.");
            var offsets = new List<ulong>();

            
            // Without CacheAll, the requested block IDs are passed on unchanged as the offsets.
            if (!request.CacheAll) //Specific offsets were given
            {
                offsets = request.BlockIds.ToList();
            }
            else //Cache the entire disk
            {
                Logger.Info($"Caching the entire disk: {request.LocalPath}. Size (bytes): {shadow.RemoteSize}.");
                // Offsets step by BlockSize from 0 up to and including RemoteSize, so RemoteSize
                // 10 with BlockSize 4 gives 0, 4 and 8.
                for (ulong i = 0; i <= (ulong)shadow.RemoteSize; i += (ulong)shadow.BlockSize)
                {
                    offsets.Add(i);
                }

                if (request.BlockIds?.Any() == true)
                {
                    Logger.Debug("Reordering offsets to put requested blocks at the front of the list.");
                    // OrderBy is stable, so requested offsets move to the front and both groups
                    // keep their ascending order; requesting 8 from 0, 4, 8 gives 8, 0, 4.
                    offsets = offsets.OrderBy(o => request.BlockIds.Contains(o) ? 0 : 1).ToList();
                }
            }

            // The last argument is false only when the bandwidth limit is ulong.MaxValue.
            var result = _cacheManager.StartPreCache(shadow, offsets,
                request.BandwidthLimitKbps == ulong.MaxValue ? false : true);
            return Task.FromResult(new CacheBlocksReply
            {
                Error = false,
                ErrorMessage = $"Cache process started for path: {request.LocalPath}. Size: {shadow.RemoteSize} bytes.",
                JobId = result
            });
        }
        
        public override Task<RateLimitReply> SetRateLimit(RateLimitMessage request, global::Grpc.Core.ServerCallContext context)
        {
            Logger.Info("Got rate limit request: " + JsonConvert.SerializeObject(request));
            // The new limit is stored on the cache manager, which all jobs share, and is echoed
            // back in the reply.
            _cacheManager.RateLimitKbps = request.RateLimitKbps;
            
            Logger.Info($"Rate limit set to: {_cacheManager.RateLimitKbps} Kbps. Only jobs with rate limits will be affected.");
            return Task.FromResult(new RateLimitReply
            {
                RateLimitKbps = request.RateLimitKbps
            });
        }

        public override Task<PreCacheJobInfoReply> GetPreCacheJobInfo(PreCacheJobInfoMessage request, global::Grpc.Core.ServerCallContext context)
        {
            Logger.Info("Got pre-cache job info request: " + JsonConvert.SerializeObject(request));
            var job = _cacheManager.GetCacheModel(request.JobId);
            // An unknown job ID yields a reply with Error set.
            if (job == null)
            {
                return Task.FromResult(new PreCacheJobInfoReply
                {
                    Error = true,
                    ErrorMessage = "No pre-cache job found for ID: " + request.JobId
                });
            }
            
            // Running is read before the progress, so a reply that says the job has ended carries
            // its final progress.
            var running = job.Running;
            // Progress is completed offsets divided by all offsets, as a percentage rounded to two
            // places, so 3 of 8 gives 37.5.
            var percent = Math.Round(((double)job.CompletedOffsets.Count / job.Offsets.Count) * 100, 2);
            Logger.Info($"Pre-cache job info for ID: {request.JobId}. Progress: {percent}%.");
            // Unlike the list call, this reply carries the job's own error flag and its error
            // messages joined by newlines, but no remote path.
            return Task.FromResult(new PreCacheJobInfoReply
            {
                Error = job.Errors,
                ErrorMessage = string.Join(Environment.NewLine, job.ErrorMessages),
                Running = running,
                ProgressPercent = (float)percent,
                DiskPath = job.DiskShadow.LocalPath,
                RemoteKind = job.DiskShadow.Kind.ToString(),
                JobId = job.JobId,
                StartTime = job.StartTime.ToString(),
                EndTime = job.EndTime.ToString()
            });
        }
        
        public override Task<PreCacheJobReply> GetPreCacheJobs(PreCacheJobMessage request, global::Grpc.Core.ServerCallContext context)
        {
            Logger.Info("Got request to get pre-cache jobs: " + JsonConvert.SerializeObject(request));
            var models = _cacheManager.GetCacheModels();
            Logger.Info($"Returning: {models.Count} jobs.");
            var reply = new PreCacheJobReply();

            foreach (var job in models)
            {
                Logger.Debug($"Returning job: {job.JobId}. Local path: {job.DiskShadow.LocalPath}. Running: {job.Running}.");
                // Each listed job is reported with Error false and an empty message whatever its
                // own error state, and this reply includes the remote path.
                reply.JobList.Add(new PreCacheJobInfoReply
                {
                    Error = false,
                    ErrorMessage = "",
                    Running = job.Running,
                    JobId = job.JobId,
                    ProgressPercent = (float)Math.Round(((double)job.CompletedOffsets.Count / job.Offsets.Count) * 100, 2),
                    DiskPath = job.DiskShadow.LocalPath,
                    RemotePath = job.DiskShadow.RemotePath,
                    RemoteKind = job.DiskShadow.Kind.ToString(),
                    StartTime = job.StartTime.ToString(),
                    EndTime = job.EndTime.ToString()
                });
            }
            
            return Task.FromResult(reply);
        }

        public override Task<ShadowCacheInfoReply> GetShadowCacheInfo(ShadowCacheInfoMessage request, global::Grpc.Core.ServerCallContext context)
        {
            var reply = new ShadowCacheInfoReply();

            foreach (var shadow in _diskShadowManager.List())
            {
                // CacheSizeMib converts the memory cache's maximum size from bytes to MiB by
                // dividing by 1024 twice.
                reply.ShadowCacheInfo.Add(new ShadowCacheInfo
                {
                    LocalPath = shadow.LocalPath,
                    CacheHits = shadow.MemCache.CacheHits,
                    CacheMisses = shadow.MemCache.CacheMisses,
                    CacheSizeMib = shadow.MemCache.MaxSizeBytes / 1024 / 1024
                });
            }
            
            return Task.FromResult(reply);
        }
    }
}
