using System;
using System.Reflection;
using System.Runtime.Caching;
using log4net;

namespace ZenroRio.DiskShadow
{
    /// <summary>
    /// Block reader for a plain remote file: the file is cut into blocks of blockSize, each block is
    /// fetched whole on its first read and kept in the file block cache under its block index.
    /// </summary>
    public class VirtualDiskBlockReader : IBlockReader
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDiskShadow _diskShadow;

        public VirtualDiskBlockReader(IDiskShadow diskShadow)
        {
            _diskShadow = diskShadow;
        }

        public ShadowIoResults ReadRemoteBlock(
            IFileCacheManager cacheManager,
            Func<long, long, byte[]> fetchFunc,
            string keyHash,
            long remoteSizeBytes,
            long position,
            int bytesToRead,
            long blockSize)
        {
            // A read past the end is cut at the end; one that starts there is end of file.
            var toRead = (int) Math.Min(bytesToRead, Math.Max(0, remoteSizeBytes - position));
            if (toRead == 0)
            {
                return new ShadowIoResults {Shadow = _diskShadow, Eof = true, Data = Array.Empty<byte>(), KeyHash = keyHash};
            }

            var buffer = new byte[toRead];
            var results = new ShadowIoResults {Shadow = _diskShadow, Data = buffer, KeyHash = keyHash};
            var done = 0;
            while (done < toRead)
            {
                var pos = position + done;
                var blockIndex = pos / blockSize;
                var blockOffset = pos % blockSize;
                var count = (int) Math.Min(toRead - done, blockSize - blockOffset);
                var key = CacheKey.GetKey(keyHash, blockIndex, blockSize);

                byte[] part = null;
                try
                {
                    part = cacheManager.Cache.GetBytes(key, blockOffset, count);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error getting block from cache. It may be corrupted. Key: {key}. Error: {ex.Message}");
                }

                if (part == null)
                {
                    var blockStart = blockIndex * blockSize;
                    var block = fetchFunc(blockStart, Math.Min(blockSize, remoteSizeBytes - blockStart));
                    if (block.Length == 0)
                    {
                        Logger.Warn($"Remote block {blockIndex} of {keyHash} could not be read.");
                        results.ReadError = true;
                        break;
                    }

                    cacheManager.Cache.Add(key, block, new CacheItemPolicy
                    {
                        AbsoluteExpiration = DateTimeOffset.UtcNow.AddDays(Properties.Settings.Default.DiskShadowCacheExpirationDays)
                    });
                    part = new byte[count];
                    Array.Copy(block, blockOffset, part, 0, Math.Min(count, block.Length - blockOffset));
                }

                Array.Copy(part, 0, buffer, done, part.Length);
                done += count;
            }

            results.ReadCount = done;
            return results;
        }
    }
}
