// Stand-in for DiscUtils.Vhdx.Disk: a VHDX image ("vhdxfile"; the region table at 192 KiB names the
// block table and the metadata, which gives the block size, sector size and disk size).
using System;
using System.IO;
using System.Text;
using DiscUtils.Formats;

namespace DiscUtils.Vhdx
{
    public class Disk : DiskImage
    {
        private static readonly Guid BatRegion = new Guid("2DC27766-F623-4200-9D64-115E9BFD4A08");
        private static readonly Guid MetadataRegion = new Guid("8B7CA206-4790-4B9A-B8FE-575F050F886E");
        private static readonly Guid FileParameters = new Guid("CAA16737-FA36-4D43-B3B6-33F0AA44E76B");
        private static readonly Guid VirtualDiskSize = new Guid("2FA54224-CD1B-4876-B211-5DBED83BF4B8");
        private static readonly Guid LogicalSectorSize = new Guid("8141BF1D-A96F-4709-BA47-F233A8FAAB5F");

        private readonly long _blockSize;
        private readonly long _chunkRatio;
        private readonly long _batOffset;

        public Disk(string path) : base(path)
        {
            if (Encoding.ASCII.GetString(ReadAt(0, 8)) != "vhdxfile")
            {
                throw new IOException("Not a VHDX file: " + path);
            }
            var regions = ReadAt(192 * 1024, 64 * 1024);
            long metadataOffset = 0;
            for (int i = 0; i < BitConverter.ToInt32(regions, 8); i++)
            {
                int entry = 16 + i * 32;
                var id = new Guid(Slice(regions, entry, 16));
                if (id == BatRegion) _batOffset = BitConverter.ToInt64(regions, entry + 16);
                if (id == MetadataRegion) metadataOffset = BitConverter.ToInt64(regions, entry + 16);
            }
            var metadata = ReadAt(metadataOffset, 64 * 1024);
            long sectorSize = 512;
            for (int i = 0; i < BitConverter.ToUInt16(metadata, 10); i++)
            {
                int entry = 32 + i * 32;
                var id = new Guid(Slice(metadata, entry, 16));
                var item = ReadAt(metadataOffset + BitConverter.ToUInt32(metadata, entry + 16), 8);
                if (id == FileParameters) _blockSize = BitConverter.ToUInt32(item, 0);
                if (id == VirtualDiskSize) SetCapacity(BitConverter.ToInt64(item, 0));
                if (id == LogicalSectorSize) sectorSize = BitConverter.ToUInt32(item, 0);
            }
            _chunkRatio = (1L << 23) * sectorSize / _blockSize;
        }

        protected override long FileOffset(long position, out int runLength)
        {
            long block = position / _blockSize, within = position % _blockSize;
            runLength = (int)(_blockSize - within);
            // A sector bitmap entry follows every chunk ratio payload entries in the block table.
            long entry = BitConverter.ToInt64(ReadAt(_batOffset + (block + block / _chunkRatio) * 8, 8), 0);
            long state = entry & 7;
            return state == 6 || state == 7 ? (entry >> 20) * 1024 * 1024 + within : -1;
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            var result = new byte[length];
            Array.Copy(data, offset, result, 0, length);
            return result;
        }
    }
}
