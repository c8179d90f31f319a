using System;

namespace ZenroRio.DiskShadow
{
    /// <summary>
    /// Serves a read of a shadow from the block cache, fetching missing blocks with fetchFunc
    /// (remote offset, byte count).
    /// </summary>
    public interface IBlockReader
    {
        ShadowIoResults ReadRemoteBlock(
            IFileCacheManager cacheManager,
            Func<long, long, byte[]> fetchFunc,
            string keyHash,
            long remoteSizeBytes,
            long position,
            int bytesToRead,
            long blockSize);
    }
}
