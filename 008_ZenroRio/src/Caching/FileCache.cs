using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Runtime.Caching
{
    /// <summary>
    /// Disk cache of byte arrays, one file per key under cacheRoot (the FileCache package's layout,
    /// with partial reads). An entry past its policy's AbsoluteExpiration is gone. Every cleanInterval
    /// the expired entries are deleted and, with limitCacheSize, the least recently used ones until
    /// the cache is within maxSizeBytes.
    /// </summary>
    public class FileCache
    {
        private const string DataFolder = "cache";
        private const string PolicyFolder = "policy";

        private readonly string _dataRoot;
        private readonly string _policyRoot;
        private readonly bool _limitCacheSize;
        private readonly TimeSpan _cleanInterval;
        private readonly long _maxSizeBytes;
        private DateTime _lastClean = DateTime.UtcNow;

        public FileCache(string cacheRoot, bool limitCacheSize = false, TimeSpan cleanInterval = default, long maxSizeBytes = 0)
        {
            _dataRoot = Path.Combine(cacheRoot, DataFolder);
            _policyRoot = Path.Combine(cacheRoot, PolicyFolder);
            _limitCacheSize = limitCacheSize;
            _cleanInterval = cleanInterval;
            _maxSizeBytes = maxSizeBytes;
            Directory.CreateDirectory(_dataRoot);
            Directory.CreateDirectory(_policyRoot);
        }

        public object this[string key]
        {
            get => Get(key);
            set => Set(key, value, new CacheItemPolicy());
        }

        public void Set(string key, object value, CacheItemPolicy policy)
        {
            File.WriteAllBytes(DataPath(key), (byte[]) value);
            File.WriteAllBytes(PolicyPath(key), BitConverter.GetBytes(policy.AbsoluteExpiration.UtcTicks));
            if (_cleanInterval > TimeSpan.Zero && DateTime.UtcNow - _lastClean > _cleanInterval)
            {
                Clean();
            }
        }

        /// <summary>Stores the entry unless one is there; true when it was stored.</summary>
        public bool Add(string key, object value, CacheItemPolicy policy)
        {
            if (Contains(key))
            {
                return false;
            }

            Set(key, value, policy);
            return true;
        }

        public bool Contains(string key)
        {
            if (!File.Exists(DataPath(key)))
            {
                return false;
            }

            if (File.Exists(PolicyPath(key)) &&
                BitConverter.ToInt64(File.ReadAllBytes(PolicyPath(key)), 0) < DateTimeOffset.UtcNow.UtcTicks)
            {
                Remove(key);
                return false;
            }

            return true;
        }

        /// <summary>The entry's bytes, or null; touch marks it used now.</summary>
        public object Get(string key, bool touch = false)
        {
            if (!Contains(key))
            {
                return null;
            }

            if (touch)
            {
                File.SetLastAccessTimeUtc(DataPath(key), DateTime.UtcNow);
            }

            return File.ReadAllBytes(DataPath(key));
        }

        /// <summary>count bytes of the entry from offset (fewer at its end), or null when it is not cached.</summary>
        public byte[] GetBytes(string key, long offset, int count)
        {
            if (!Contains(key))
            {
                return null;
            }

            using (var stream = new FileStream(DataPath(key), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var bytes = new byte[Math.Max(0, Math.Min(count, stream.Length - offset))];
                stream.Seek(offset, SeekOrigin.Begin);
                var read = 0;
                while (read < bytes.Length)
                {
                    read += stream.Read(bytes, read, bytes.Length - read);
                }

                File.SetLastAccessTimeUtc(DataPath(key), DateTime.UtcNow);
                return bytes;
            }
        }

        public IEnumerable<string> GetKeys()
        {
            return Directory.EnumerateFiles(_dataRoot).Select(Path.GetFileName).ToList();
        }

        /// <summary>Deletes the entry; a file still in use is left unless throwOnError.</summary>
        public object Remove(string key, bool throwOnError = false)
        {
            var value = File.Exists(DataPath(key)) ? File.ReadAllBytes(DataPath(key)) : null;
            try
            {
                File.Delete(DataPath(key));
                File.Delete(PolicyPath(key));
            }
            catch (IOException) when (!throwOnError)
            {
            }

            return value;
        }

        public void Clear()
        {
            foreach (var key in GetKeys())
            {
                Remove(key);
            }
        }

        private void Clean()
        {
            _lastClean = DateTime.UtcNow;
            var entries = GetKeys().Where(Contains).Select(k => new FileInfo(DataPath(k)))
                .OrderBy(f => f.LastAccessTimeUtc).ToList();
            var size = entries.Sum(f => f.Length);
            foreach (var entry in entries)
            {
                if (!_limitCacheSize || size <= _maxSizeBytes)
                {
                    break;
                }

                Remove(entry.Name);
                size -= entry.Length;
            }
        }

        private string DataPath(string key) => Path.Combine(_dataRoot, key);

        private string PolicyPath(string key) => Path.Combine(_policyRoot, key);
    }
}
