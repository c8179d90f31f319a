using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model
{
    /// <summary>
    /// Body of a diskshadows/cache request. The session id goes in the query string.
    /// </summary>
    public class BlockCacheSpec
    {
        public bool CacheAllBlocks { get; set; }
        public string LocalPath { get; set; }
        public List<long> Offsets { get; set; }
        public ulong RateLimitKbps { get; set; }
    }
}
