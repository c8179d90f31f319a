using System.Runtime.InteropServices;

namespace VirtFsService.Common.BundleSupport.BundleStructs
{
    /// <summary>
    /// Header of one stored block of an FA1 bundle; in the bundle each header is followed by the
    /// block's data, and the dictionary at the end repeats all headers in block order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BlockHeader
    {
        /// <summary>Offset of the block's data in the bundle (just after its header).</summary>
        public long DataOffset;
        public uint CompressedDataSize;
        public uint UncompressedDataSize;

        /// <summary>Bytes the block takes in the bundle.</summary>
        public long DataSize => CompressedDataSize;
    }

    /// <summary>Last bytes of an FA1 bundle: where the block dictionary starts.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BundleFooter
    {
        public const uint FaOneSignature = 0x31414621; // "!FA1"

        public long DictionaryOffset;
        public uint Signature;
    }
}
