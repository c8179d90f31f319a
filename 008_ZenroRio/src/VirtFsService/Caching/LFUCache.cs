using System.Collections.Generic;
using System.Linq;

namespace VirtFsService.Common.Caching
{
    /// <summary>
    /// In-memory block cache bounded by size: when a new block does not fit, the least frequently
    /// read blocks are dropped first. Counts hits and misses of GetBlock.
    /// </summary>
    public class LFUCache
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();
        private ulong _sizeBytes;

        public LFUCache(ulong maxSizeMiB)
        {
            // The sum is computed in bytes as a ulong, so 64 MiB gives 67,108,864 bytes. A limit
            // of zero turns away every nonempty block.
            MaxSizeBytes = maxSizeMiB * 1024 * 1024;
        }

        public ulong MaxSizeBytes { get; }

        public ulong CacheHits { get; private set; }

        public ulong CacheMisses { get; private set; }

        public Block GetBlock(string key)
        {
            lock (_lock)
            {
                if (_entries.TryGetValue(key, out var entry))
                {
                    entry.Uses++;
                    CacheHits++;
                    return entry.Block;
                }

                CacheMisses++;
                return null;
            }
        }

        public void AddBlock(string key, Block block)
        {
            var size = (ulong) block.Data.Length;
            lock (_lock)
            {
                // A block larger than the whole limit is never stored. This also stops the
                // eviction loop below from emptying the dictionary and then calling First on
                // nothing. A key that is already present keeps its old block and its use count.
                if (size > MaxSizeBytes || _entries.ContainsKey(key))
                {
                    return;
                }

                while (_sizeBytes + size > MaxSizeBytes)
                {
                    // This is a full sort on every eviction. Entries with equal Uses go in the
                    // order the dictionary enumerates them.
                    var evict = _entries.OrderBy(e => e.Value.Uses).First();
                    _entries.Remove(evict.Key);
                    _sizeBytes -= (ulong) evict.Value.Block.Data.Length;
                }

                // New entries start at zero uses, so a block that was just added is among the
                // first to be evicted.
                _entries[key] = new Entry {Block = block};
                _sizeBytes += size;
            }
        }

        private class Entry
        {
            public Block Block;
            public long Uses;
        }
    }
}
