// Stand-in for DiscUtils.Vhd.Disk: a fixed or dynamic VHD image (big-endian footer "conectix" at the
// end; a dynamic disk's header "cxsparse" gives its block table).
using System;
using System.IO;
using System.Text;
using DiscUtils.Formats;

namespace DiscUtils.Vhd
{
    public class Disk : DiskImage
    {
        private readonly bool _dynamic;
        private readonly long _blockSize;
        private readonly long _bitmapSize;
        private readonly uint[] _blockTable;

        public Disk(string path) : base(path)
        {
            var footer = ReadAt(File.Length - 512, 512);
            if (Encoding.ASCII.GetString(footer, 0, 8) != "conectix")
            {
                throw new IOException("Not a VHD file: " + path);
            }
            SetCapacity(BigEndian(footer, 48, 8));
            uint diskType = (uint)BigEndian(footer, 60, 4);
            if (diskType == 2)
            {
                return;
            }
            _dynamic = true;
            var header = ReadAt(BigEndian(footer, 16, 8), 1024);
            long tableOffset = BigEndian(header, 16, 8);
            int entries = (int)BigEndian(header, 28, 4);
            _blockSize = BigEndian(header, 32, 4);
            _bitmapSize = ((_blockSize / 512 / 8) + 511) / 512 * 512;
            var table = ReadAt(tableOffset, entries * 4);
            _blockTable = new uint[entries];
            for (int i = 0; i < entries; i++)
            {
                _blockTable[i] = (uint)BigEndian(table, i * 4, 4);
            }
        }

        protected override long FileOffset(long position, out int runLength)
        {
            if (!_dynamic)
            {
                runLength = (int)Math.Min(int.MaxValue, Capacity - position);
                return position;
            }
            long block = position / _blockSize, within = position % _blockSize;
            runLength = (int)(_blockSize - within);
            uint sector = _blockTable[block];
            return sector == uint.MaxValue ? -1 : sector * 512L + _bitmapSize + within;
        }

        private static long BigEndian(byte[] data, int offset, int length)
        {
            long value = 0;
            for (int i = 0; i < length; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }
}
