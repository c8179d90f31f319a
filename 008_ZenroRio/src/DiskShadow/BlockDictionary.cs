/*
 * Holds the block headers of an FA1 bundle in a concurrent dictionary keyed by block index. All
 * loading happens in the constructor. It reads a fixed 10240-byte footer from the end of the given
 * shadow and takes the dictionary offset from it. It then reads from that offset to RemoteSize,
 * parses the headers and stores them under indices 0 to n-1. Construction reads through the
 * shadow's own Read method, and a shadow without FaOneMode is rejected before any read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VirtFsService.Common.BundleSupport;
using VirtFsService.Common.BundleSupport.BundleStructs;

namespace ZenroRio.DiskShadow
{
    public class BlockDictionary
    {
        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used only to name the shadow's path in error messages.
        /// </summary>
        private IDiskShadow _diskShadow;
        private readonly ConcurrentDictionary<long, BlockHeader> _blockDictionary = new ConcurrentDictionary<long, BlockHeader>();
        public int NumBlocks => _blockDictionary.Count;
        /// <summary>
        /// Both totals sum over every stored header, and with no headers they are 0.
        /// </summary>
        public long? TotalCompressedSize => _blockDictionary.Values?.Sum(b => b.DataSize);
        public long? TotalUncompressedSize => _blockDictionary.Values?.Sum(b => b.UncompressedDataSize);
        /// <summary>
        /// Set from the first header's uncompressed size after loading, and stays 0 when the parsed
        /// dictionary is empty.
        /// </summary>
        public long BlockSize { get; set; }

        /// <summary>
        /// An existing key is replaced through TryUpdate, with the value just read as the
        /// comparand, so a concurrent change between that read and the update is left in place; a
        /// new key is simply added.
        /// </summary>
        public void Add(long key, BlockHeader data)
        {
            if (_blockDictionary.ContainsKey(key))
            {
                _blockDictionary.TryUpdate(key, data, _blockDictionary[key]);
                return;
            }
            _blockDictionary.TryAdd(key, data);
        }

        /// <summary>
        /// A missing key returns the type's default value instead of throwing.
        /// </summary>
        public BlockHeader Get(long key)
        {
            _blockDictionary.TryGetValue(key, out var result);
            return result;
        }

        public void Remove(long key)
        {
            _blockDictionary.TryRemove(key, out var result);
        }

        public void Clear()
        {
            _blockDictionary.Clear();
        }

        public bool ContainsKey(long key)
        {
            return _blockDictionary.ContainsKey(key);
        }

        public int Count()
        {
            return _blockDictionary.Count;
        }

        public List<BlockHeader> GetBlockHeaders()
        {
            return _blockDictionary.Values.ToList();
        }

        public BlockDictionary(IDiskShadow inputShadow)
        {
            if (inputShadow == null) { throw new ArgumentNullException(nameof(inputShadow)); }
            if (inputShadow.FaOneMode == false) { throw new ArgumentException("Block dictionary can only be created for FA1 mode shadows."); }
            _diskShadow = inputShadow;
            Logger.Debug("Reading block dictionary for " + inputShadow.RemotePath + ".");
            // The footer is taken as the last 10240 bytes, so for a 1,000,000-byte shadow the read
            // starts at offset 989,760.
            var footerLength = 10240;
            var footerOffset = inputShadow.RemoteSize - footerLength;
            var footerBytes = inputShadow.Read(footerOffset, footerLength);
            var footerData = footerBytes.Data;
            // An empty read, or a read error at end of file, means no footer could be obtained.
            if (footerData.Length == 0 || (footerBytes.ReadError && footerBytes.Eof))
            {
                throw new InvalidOperationException($"Error reading the footer from the shadow at path: {_diskShadow.RemotePath}. Read {footerData.Length} bytes.");
            }

            // A read error with an all-zero buffer is treated as data that was neither reachable
            // remotely nor held in the cache.
            if (footerBytes.ReadError && IsAllZeros(footerData))
            {
                throw new InvalidOperationException($"Error reading the footer from the shadow at path: {_diskShadow.RemotePath}. Offline and not in cache.");
            }
            Logger.Debug($"Read {footerData.Length} bytes from the end of the shadow.");
            
            var bundleInfo = BundleReader.GetBundleInfo(footerData);

            var indexOffset = bundleInfo.Footer.DictionaryOffset;
            // The dictionary runs from its offset to the end of the shadow, so an offset of
            // 900,000 in a 1,000,000-byte shadow gives a 100,000-byte read.
            var dictionaryLength = inputShadow.RemoteSize - bundleInfo.Footer.DictionaryOffset;

            // The length is cast to int, so the dictionary region has to fit in int range.
            var indexRead = inputShadow.Read(indexOffset, (int)dictionaryLength);
            var indexBytes = indexRead.Data;

            if (indexBytes.Length == 0 || (indexRead.ReadError && indexRead.Eof))
            {
                throw new InvalidOperationException("Error reading the block dictionary from the shadow at path: " + _diskShadow.RemotePath + ".");
            }

            if (indexRead.ReadError && IsAllZeros(indexBytes))
            {
                throw new InvalidOperationException("Error reading the block dictionary from the shadow at path: " + _diskShadow.RemotePath + ". Offline and not in cache.");
            }
            
            var blockDictionary = BundleReader.ReadDictionary(indexBytes);
            // Each header is stored under its position in the parsed list, which is the index
            // GetHeader and Get expect.
            for (int i = 0; i < blockDictionary.Count; i++) { Add(i, blockDictionary[i]); }

            // The first block's uncompressed size becomes the block size for the whole dictionary.
            if (blockDictionary.Count > 0) { BlockSize = blockDictionary[0].UncompressedDataSize; }
        }

        /// <summary>
        /// Only the upper bound is checked, so a negative index reaches Get and returns the default
        /// value.
        /// </summary>
        public BlockHeader GetHeader(int blockIndex)
        {
            if (blockIndex >= NumBlocks)
            {
                throw new ArgumentException($"Block index {blockIndex} is out of range for block dictionary with {NumBlocks} blocks.");
            }
            return Get(blockIndex);
        }

        private bool IsAllZeros(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
