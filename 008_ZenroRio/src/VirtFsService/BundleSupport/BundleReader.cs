using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using VirtFsService.Common.BundleSupport.BundleStructs;

namespace VirtFsService.Common.BundleSupport
{
    public class BundleInfo
    {
        public BundleFooter Footer { get; set; }
    }

    /// <summary>Reads the footer and the block dictionary at the end of an FA1 bundle.</summary>
    public static class BundleReader
    {
        private static readonly int FooterSize = Marshal.SizeOf(typeof(BundleFooter));
        private static readonly int HeaderSize = Marshal.SizeOf(typeof(BlockHeader));

        /// <summary>tail holds the last bytes of the bundle; the footer is at its end.</summary>
        public static BundleInfo GetBundleInfo(byte[] tail)
        {
            if (tail.Length < FooterSize)
            {
                throw new InvalidDataException("Bundle tail is shorter than its footer.");
            }

            var footer = Read<BundleFooter>(tail, tail.Length - FooterSize);
            if (footer.Signature != BundleFooter.FaOneSignature)
            {
                throw new InvalidDataException("Not an FA1 bundle: footer signature does not match.");
            }

            return new BundleInfo {Footer = footer};
        }

        /// <summary>index runs from the dictionary offset to the end of the bundle, footer included.</summary>
        public static List<BlockHeader> ReadDictionary(byte[] index)
        {
            var headers = new List<BlockHeader>();
            for (var offset = 0; offset + HeaderSize <= index.Length - FooterSize; offset += HeaderSize)
            {
                headers.Add(Read<BlockHeader>(index, offset));
            }

            return headers;
        }

        private static T Read<T>(byte[] bytes, int offset) where T : struct
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T) Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
