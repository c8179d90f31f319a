/*
 * Identifies an archive's format by reading its first Size bytes and matching them, as hyphenated
 * uppercase hex text, against known prefixes. Detect holds all the logic. The constants are also
 * the signature source for Header, which writes the Lou prefix and checks it on read.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou
{
    using System;
    using System.IO;

    internal static class Signature
    {
        #region Constants

        /// <summary>
        /// Size of the lou signature
        /// </summary>
        /// <value>
        ///  size
        /// </value>
        /// <remarks>
        /// Contains lou header, format and version
        /// </remarks>
        public const int Size = 16;

        /// <summary>
        /// Each signature is kept in BitConverter.ToString form, two hex digits per byte joined by
        /// hyphens, so that StartsWith can test it against the converted bytes.
        /// </summary>
        public const string SevenZip = "37-7A-BC-AF-27-1C";

        public const string Zip = "50-4B-03-04";

        public const string Tar = "75-73-74-61-72";

        public const string LouLz4V1 = "0F-46-08-4E-1B-01";

        #endregion

        #region Methods

        internal static void Detect(Stream stream, out ArchiveFormat archiveFormat, out ArchiveVersion archiveVersion)
        {
            // Length and the Position assignment below also need a seekable stream.
            if (!stream.CanRead)
            {
                throw new ArgumentException("The stream must be readable.");
            }

            if (stream.Length < Size)
            {
                throw new ArgumentException("The stream is invalid.");
            }

            var bytes = new byte[Size];

            int toRead;
            int read = 0;
            int offset = 0;

            stream.Position = 0;

            // Stream.Read may return fewer bytes than requested, so the loop keeps reading at the
            // advancing offset until all 16 bytes are in. It leaves the stream positioned just
            // after them.
            for (toRead = Size; toRead > 0; toRead -= read)
            {
                read = stream.Read(bytes, offset, toRead);
                offset += read;
            }

            archiveFormat = ArchiveFormat.Unassigned;
            // Only V1 is ever reported, whatever format is detected.
            archiveVersion = ArchiveVersion.V1;

            string hexDisplayString = BitConverter.ToString(bytes);

            // Prefixes are tested in this order and the first match wins; e.g. bytes 50 4B 03 04
            // at the start give text beginning 50-4B-03-04, which is reported as Zip.
            if (hexDisplayString.StartsWith(SevenZip))
            {
                archiveFormat = ArchiveFormat.SevenZip;
            }
            else if (hexDisplayString.StartsWith(Tar))
            {
                archiveFormat = ArchiveFormat.Tar;
            }
            else if (hexDisplayString.StartsWith(Zip))
            {
                archiveFormat = ArchiveFormat.Zip;
            }
            else if (hexDisplayString.StartsWith(LouLz4V1))
            {
                archiveFormat = ArchiveFormat.Lou;
            }

            if (archiveFormat == ArchiveFormat.Unassigned)
            {
                throw new ArgumentException("unexpected signature = " + hexDisplayString);
            }
        }

        #endregion
    }
}
