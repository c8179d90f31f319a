using System;
using System.IO;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    /// <summary>
    /// Child disks and growing through diskpart (IVhdExeCommandV2); the disk's size and partition
    /// table are read from the VHD file itself (footer, dynamic header, block table and MBR).
    /// </summary>
    public class VhdExeCommandV3 : IVhdExeCommandV3
    {
        private const int MaxTries = 3;
        private const int SleepMs = 1000;
        private readonly ILogManager _logManager;
        private readonly IVhdExeCommandV2 _vhdExeCommandV2;

        public VhdExeCommandV3(ILogManager logManager, IVhdExeCommandV2 vhdExeCommandV2)
        {
            _logManager = logManager;
            _vhdExeCommandV2 = vhdExeCommandV2;
        }

        [Log(Args = true)]
        public virtual void CreateChild(string parentVhdFileNameAndPath, string childVhdFileNameAndPath)
        {
            // Note the order: V2's Create takes the child first, then the parent.
            _vhdExeCommandV2.Create(childVhdFileNameAndPath, parentVhdFileNameAndPath);
        }

        /// <summary>
        /// largestPartition is the 1-based MBR slot of the biggest partition (0 when none), with
        /// its length in 512-byte sectors; capacityInBytes is the virtual disk's size.
        /// </summary>
        [Log(Args = true)]
        public virtual void GetVhdInformation(string vhdPath, out int largestPartition, out long largestSectorCount, out long capacityInBytes)
        {
            using (var stream = File.OpenRead(vhdPath))
            {
                // A VHD ends with a 512-byte footer whose first eight bytes are the cookie
                // "conectix".
                var footer = ReadAt(stream, stream.Length - 512, 512);
                if (Encoding.ASCII.GetString(footer, 0, 8) != "conectix")
                    throw new InvalidDataException(vhdPath + " is not a VHD file");
                // Footer fields are big-endian: current size at 48 (8 bytes), disk type at 60 (4
                // bytes), and the dynamic header's offset at 16.
                capacityInBytes = BigEndian(footer, 48);
                var diskType = (int)BigEndian(footer, 60, 4);
                byte[] mbr;
                // Type 2 is a fixed disk, whose data starts at file offset 0, so the first sector
                // is the MBR.
                if (diskType == 2)
                    mbr = ReadAt(stream, 0, 512);
                else
                {
                    // Other types have a dynamic header, with the block table's offset at 16 and
                    // the block size at 32.
                    var header = ReadAt(stream, BigEndian(footer, 16), 1024);
                    var batOffset = BigEndian(header, 16);
                    var blockSize = BigEndian(header, 32, 4);
                    var block0 = BigEndian(ReadAt(stream, batOffset, 4), 0, 4);
                    // Each block begins with a sector bitmap, one bit per 512-byte sector, padded
                    // to whole sectors. Example: a 2 MiB block has 4096 sectors, giving a 512-byte
                    // bitmap.
                    var bitmapSize = (blockSize / 512 / 8 + 511) / 512 * 512;
                    // Block table entries are sector numbers. 0xFFFFFFFF marks block 0 as
                    // unallocated, and it is then treated as an all-zero MBR with no partitions.
                    mbr = block0 == 0xFFFFFFFF ? new byte[512] : ReadAt(stream, block0 * 512 + bitmapSize, 512);
                }
                largestPartition = 0;
                largestSectorCount = 0;
                // The four 16-byte MBR entries start at 446. Byte 4 is the partition type (0 means
                // empty), and bytes 12-15 hold the little-endian sector count.
                for (var i = 0; i < 4; i++)
                {
                    long sectors = BitConverter.ToUInt32(mbr, 446 + i * 16 + 12);
                    // Strictly greater, so on equal sizes the lower slot wins.
                    if (mbr[446 + i * 16 + 4] != 0 && sectors > largestSectorCount)
                    {
                        largestPartition = i + 1;
                        largestSectorCount = sectors;
                    }
                }
            }
        }

        /// <summary>
        /// Grows a disk smaller than expected to the expected size, then extends its largest
        /// partition over the new space.
        /// </summary>
        [Log(Args = true)]
        public virtual void AutoExpandExtendIfSmall(string vhdPath, long expectedCapacityInBytes)
        {
            GetVhdInformation(vhdPath, out var largestPartition, out _, out var capacityInBytes);
            if (capacityInBytes >= expectedCapacityInBytes)
            {
                _logManager.WriteDebug($"capacity {capacityInBytes} >= expected {expectedCapacityInBytes}, nothing to do");
                return;
            }
            // Expand takes megabytes, and integer division drops any part below 1 MiB. Example:
            // 10737418240 bytes gives 10240.
            _vhdExeCommandV2.Expand(vhdPath, expectedCapacityInBytes / 1024 / 1024);
            // Extend runs only when an MBR partition was found, with 3 tries and 1 s between them.
            if (largestPartition > 0)
                _vhdExeCommandV2.Extend(vhdPath, largestPartition, MaxTries, SleepMs);
        }

        private static byte[] ReadAt(Stream stream, long offset, int count)
        {
            var bytes = new byte[count];
            stream.Position = offset;
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(bytes, read, count - read);
                // Read may return fewer bytes than asked. A zero return before count bytes means
                // the file is shorter than its headers claim.
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return bytes;
        }

        private static long BigEndian(byte[] bytes, int offset, int length = 8)
        {
            // Most significant byte first. With length 8, a set top bit gives a negative long.
            return bytes.Skip(offset).Take(length).Aggregate(0L, (value, b) => (value << 8) | b);
        }
    }
}
