/*
 * Fixed 24-byte Lou archive header: the 16-byte Lou signature followed by the 8-byte FilePosition.
 * New headers take their signature from Signature.LouLz4V1. Headers read back are checked against
 * that prefix and rejected if it does not match.
 */
using System;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.V1
{
    using BrisaTec.ProfileUnity.Client.Framework.Sys;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

    internal class Header
    {
        #region Constants

        /// <summary>
        /// Size of the header
        /// </summary>
        /// <value>
        ///  size
        /// </value>
        /// <remarks>
        /// Contains lou header, format and version
        /// </remarks>
        public const int Size = 24;
        public const ArchiveFormat Format = ArchiveFormat.Lou;
        /// <summary>
        /// Built by the public constructor with Signature.Size bytes; Read requests exactly that
        /// many from the stream.
        /// </summary>
        public readonly byte[] SignatureBytes;

        /// <summary>
        /// Offset where the manifest ends; LouExtractor reads entries while the stream position is
        /// below it.
        /// </summary>
        public long FilePosition;


        #endregion
        #region Constructor
        public Header()
        {
            var hexString = BitConverter2.HexToBytes(Signature.LouLz4V1);
            SignatureBytes = new byte[Signature.Size];
            // Copies no more than Signature.Size bytes, so a longer converted value cannot overrun
            // the array.
            Array.Copy(hexString, SignatureBytes, Math.Min(Signature.Size, hexString.Length));
        }

        private Header(byte[] signatureBytes)
        {
            SignatureBytes = signatureBytes;
            var hexDisplayString = BitConverter.ToString(SignatureBytes);
            if (!hexDisplayString.StartsWith(Signature.LouLz4V1))
            {
                throw new ArgumentException("invalid signature = " + hexDisplayString);
            }
        }
        #endregion
        internal void Write(BinaryWriter binaryWriter)
        {
            binaryWriter.Write(SignatureBytes);
            // 16 signature bytes plus this 8-byte long make up the 24 bytes of Size.
            binaryWriter.Write(FilePosition);
        }

        /// <summary>
        /// Reads in the same order that Write emits. A signature that does not start with the Lou
        /// prefix makes the private constructor throw ArgumentException.
        /// </summary>
        internal static Header Read(BinaryReader binaryReader)
        {
            var signature = binaryReader.ReadBytes(Signature.Size);
            var filePosition = binaryReader.ReadInt64();
            return new Header(signature)
                {
                    FilePosition = filePosition
                };
        }
    }
}
