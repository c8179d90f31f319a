using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using ZenroRio.DiskShadow;
using VirtFsService.Common.BundleSupport.BundleStructs;

namespace ZenroRio.DiskShadow
{
	class FaOneBlockReader : IBlockReader
	{
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IDiskShadow _diskShadow;

		public FaOneBlockReader(IDiskShadow diskShadow)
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
                var results = new ShadowIoResults();

                // Buffer to hold overall read.
				var buffer = new byte[bytesToRead];

				byte[] cachedBuffer = null;
				var pos = position;
				var toRead = bytesToRead;
				long overallRead = 0;
				var buffidx = 0;

				// Number of dictionary blocks in one cache block, e.g. a 262144-byte cache block
				// over 65536-byte remote blocks gives 4.
				var numBlocks = blockSize / _diskShadow.BlockDictionary.BlockSize;

				//
				// check if read would go over file EOF
				//
				if (position + bytesToRead > remoteSizeBytes)
				{
					// The request is clipped to the remote size, e.g. size 1000 at position 900
					// asking for 512 reads 100.
					bytesToRead =
						Convert.ToInt32(remoteSizeBytes - position);
					toRead = bytesToRead;

					Logger.Debug($"To read bytes adjusted to: {bytesToRead} to avoid running over EOF.");

					// if read goes past EOF and adjusted bytesToRead is zero we return EOF
					if (bytesToRead <= 0)
					{
						Logger.Debug("EOF reached. Not performing read operation.");
                        return new ShadowIoResults { Eof = true, Data = Array.Empty<byte>(), ReadCount = 0 };
					}
				}

				// how much we have read in the current block and how much we have left
				while (toRead > 0)
				{

					// what block did we start in this read operation
					var currentStartBlock = (long)Math.Floor((decimal)pos / blockSize);
					// Each cache entry holds one whole cache block, keyed by the key hash and the
					// cache-block index.
					var cacheKey = CacheKey.GetKey(keyHash, currentStartBlock, _diskShadow.BlockSize);

					// where did the actual read operation start in our local buffer
					var localBlockOffset = pos % blockSize;

					// how much will we attempt to read of the local block
					var toReadLocalBlock = localBlockOffset + toRead < blockSize
						? localBlockOffset + toRead
						: localBlockOffset + (blockSize - localBlockOffset);

					var curBlkReadSize = toReadLocalBlock - localBlockOffset;
					var localRead = toReadLocalBlock - localBlockOffset;

					// what is the remote block index we need to request
					int blockIndex = (int)(Math.Floor((double)pos / _diskShadow.BlockDictionary.BlockSize));

					// force to block boundary
					blockIndex -= blockIndex % (int)numBlocks;

					cachedBuffer = null;
					try
					{
						cachedBuffer = cacheManager.Cache.GetBytes(cacheKey, localBlockOffset, (int)curBlkReadSize);
					}
					catch (Exception ex)
					{
						Logger.Error($"Error getting block from cache. It may be corrupted. Key: {cacheKey}. Error: {ex.Message}");
					}

					var haveRead = Math.Min(localRead, toRead);

					if (haveRead != 0)
					{
						if (cachedBuffer != null)
						{
							if (Logger.IsDebugEnabled)
							{
								Logger.Debug($"FaOne Buffer (cached) read start: {localBlockOffset}, Read end: {toReadLocalBlock}");
							}

							// The full returned slice is copied, so the cache must return exactly
							// curBlkReadSize bytes from localBlockOffset.
							Array.Copy(cachedBuffer, 0, buffer, buffidx, cachedBuffer.Length);
						}
						else
						{
							// allocate the entire block
							cachedBuffer = new byte[blockSize];

							// we always fulfill an entire block
							var blocksToRead = new List<BlockHeader>((int)numBlocks);

							for (var i = 0; i < numBlocks; i++)
							{
								var bh = _diskShadow.BlockDictionary.GetHeader(blockIndex);

								blocksToRead.Add(bh);

								blockIndex++;

								// The last group can have fewer blocks than numBlocks when the
								// file ends partway through it.
								if (blockIndex >= _diskShadow.BlockDictionary.Count())
								{
									Logger.Warn($"Block index {blockIndex} is greater than the block dictionary count {_diskShadow.BlockDictionary.Count()}. Breaking.");
									break;
								}
							}

							// allocate our blocks to be read
							var blkHeaderSize = Marshal.SizeOf(typeof(BlockHeader));

							var readSize = 0;

							foreach (var bh in blocksToRead)
							{
								readSize += (int)bh.CompressedDataSize;
							}

							// Stored blocks are consecutive header-then-data records, so one fetch
							// starting at the first header covers every block in the group.
							readSize += (blkHeaderSize * blocksToRead.Count);

							var data = fetchFunc(blocksToRead[0].DataOffset - blkHeaderSize, readSize);

							var headerOffset = blkHeaderSize;
							var decompOffset = 0;

							// handle multi-block reads
							for (var i = 0; i < blocksToRead.Count; i++)
							{
								// read a block
								var header = blocksToRead[i];

								var rBuffer = new byte[header.CompressedDataSize];
								var cBuffer = new byte[header.UncompressedDataSize];

								// read block
								Array.Copy(data, headerOffset, rBuffer, 0, rBuffer.Length);

                                // Equal sizes mark a block stored without compression; it is
                                // copied as is.
                                if (header.UncompressedDataSize != header.CompressedDataSize)
                                {
                                    K4os.Compression.LZ4.LZ4Codec.Decode(rBuffer, 0, rBuffer.Length,
                                   cBuffer, 0, cBuffer.Length);
                                }
                                else
                                {
                                    cBuffer = rBuffer;
                                }

								Array.Copy(cBuffer, 0, cachedBuffer, decompOffset, cBuffer.Length);

								// update our read pointers
								headerOffset += (int)header.CompressedDataSize + blkHeaderSize;
								decompOffset += (int)header.UncompressedDataSize;
							}

							// get our exact portion from the decompressed block
							Array.Copy(cachedBuffer, localBlockOffset, buffer, buffidx, curBlkReadSize);
							
							// add the rest to the file cache
							cacheManager.Cache.Add(cacheKey, cachedBuffer, new System.Runtime.Caching.CacheItemPolicy() { AbsoluteExpiration = DateTimeOffset.UtcNow.AddDays(Properties.Settings.Default.DiskShadowCacheExpirationDays) });
						}

						buffidx += (int)haveRead;
						toRead -= (int)haveRead;
						pos += haveRead;
						overallRead += haveRead;
					}
					else
					{
						break;
					}
				}

				results.Data = buffer;
				results.ReadCount = overallRead;
				// Eof is set when fewer bytes were gathered than the clipped request asked for.
				results.Eof = overallRead < bytesToRead;
				results.Shadow = _diskShadow;
				results.ReadError = false;
				results.KeyHash = keyHash;

			return results;
		}
	}
}
