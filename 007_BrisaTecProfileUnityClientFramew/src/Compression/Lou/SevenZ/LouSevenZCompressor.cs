/*
 * Builds archives with the SevenZip library from a list of file and folder paths or from a
 * dictionary of named streams, writing either to a path or to an output stream. Each of the four
 * Compress overloads first translates the framework's own format and level enums through the
 * private Convert pair. It then configures a fresh SevenZipCompressor that keeps the directory
 * structure and uses fast compression. No state is shared between calls, since every call creates
 * its own compressor. Unsupported values throw ArgumentException in Convert before any archive
 * work starts.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.SevenZ
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    internal class LouSevenZCompressor
    {
        #region Public Methods

        /// <summary>
        /// Archives the given paths into a file at archiveFile. Both conversions run first, so an
        /// unsupported format such as ArchiveFormat.Lou throws before the compressor is created or
        /// the paths are enumerated.
        /// </summary>
        public void Compress(IEnumerable<string> filesAndFolders, string archiveFile, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            var outArchiveFormat = Convert(archiveFormat);
            var convert = Convert(compressionLevel);
            var compressor = new SevenZip.SevenZipCompressor();
            compressor.ArchiveFormat = outArchiveFormat;
            compressor.CompressionLevel = convert;
            // These two settings are fixed in every overload; only the format and the level come
            // from the caller.
            compressor.DirectoryStructure = true;
            compressor.FastCompression = true;
            // ToArray enumerates the input once, so the emptiness test and the call below see the
            // same items even when the sequence is lazy.
            var openfilesandFolders = filesAndFolders.ToArray(); //open here only until actual use
            // An empty input is not passed on as an empty array; it becomes a one-element array
            // holding an empty string.
            compressor.CompressFiles(archiveFile, (openfilesandFolders.Length == 0) ? new[] { "" } : openfilesandFolders);
        }

        /// <summary>
        /// Same steps as the path overload, but the archive goes into the caller's stream, which
        /// this method does not dispose.
        /// </summary>
        public void Compress(IEnumerable<string> filesAndFolders, Stream outputArchiveFile, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            var outArchiveFormat = Convert(archiveFormat);
            var convert = Convert(compressionLevel);
            var compressor = new SevenZip.SevenZipCompressor();
            compressor.ArchiveFormat = outArchiveFormat;
            compressor.CompressionLevel = convert;
            compressor.DirectoryStructure = true;
            compressor.FastCompression = true;
            var openfilesandFolders = filesAndFolders.ToArray(); //open here only until actual use
            compressor.CompressFiles(outputArchiveFile, (openfilesandFolders.Length == 0) ? new[]{""} : openfilesandFolders);
        }


        /// <summary>
        /// Archives in-memory content: each dictionary key is handed to CompressStreamDictionary
        /// together with its stream. Unlike the path overloads, there is no empty-input
        /// substitution, so an empty dictionary is passed as is.
        /// </summary>
        public void Compress(Dictionary<string, Stream> streams, string archiveFile, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            var outArchiveFormat = Convert(archiveFormat);
            var convert = Convert(compressionLevel);
            var compressor = new SevenZip.SevenZipCompressor
            {
                ArchiveFormat = outArchiveFormat,
                CompressionLevel = convert,
                DirectoryStructure = true,
                FastCompression = true
            };
            compressor.CompressStreamDictionary(streams, archiveFile);
        }

        /// <summary>
        /// Stream-to-stream variant of the dictionary overload; nothing here disposes the input
        /// streams or outputArchiveFile.
        /// </summary>
        public void Compress(Dictionary<string, Stream> streams, Stream outputArchiveFile, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            var outArchiveFormat = Convert(archiveFormat);
            var convert = Convert(compressionLevel);
            var compressor = new SevenZip.SevenZipCompressor
            {
                ArchiveFormat = outArchiveFormat,
                CompressionLevel = convert,
                DirectoryStructure = true,
                FastCompression = true
            };
            compressor.CompressStreamDictionary(streams, outputArchiveFile);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Every accepted format maps to the matching SevenZip output format. The Lou format and others
        /// throw.
        /// </summary>
        private static SevenZip.OutArchiveFormat Convert(ArchiveFormat archiveFormat)
        {
            SevenZip.OutArchiveFormat sevenZipArchiveFormat;

            switch (archiveFormat)
            {
                case ArchiveFormat.SevenZip:
                    sevenZipArchiveFormat = SevenZip.OutArchiveFormat.SevenZip;
                    break;

                case ArchiveFormat.Zip:
                    sevenZipArchiveFormat = SevenZip.OutArchiveFormat.Zip;
                    break;

                case ArchiveFormat.Tar:
                    sevenZipArchiveFormat = SevenZip.OutArchiveFormat.Tar;
                    break;

                default:
                    throw new ArgumentException("unexpected archiveFormat = " + archiveFormat);
            }

            return sevenZipArchiveFormat;
        }

        /// <summary>
        /// Maps each of the six framework levels one-to-one onto the SevenZip level of the same
        /// name, e.g. CompressionLevel.Ultra becomes SevenZip.CompressionLevel.Ultra. Any other
        /// value, such as an undefined integer cast to the enum, throws.
        /// </summary>
        private static SevenZip.CompressionLevel Convert(CompressionLevel compressionLevel)
        {
            SevenZip.CompressionLevel sevenZipCompressionLevel;

            switch (compressionLevel)
            {
                case CompressionLevel.Fast:
                    sevenZipCompressionLevel = SevenZip.CompressionLevel.Fast;
                    break;

                case CompressionLevel.High:
                    sevenZipCompressionLevel = SevenZip.CompressionLevel.High;
                    break;

                case CompressionLevel.Low:
                    sevenZipCompressionLevel = SevenZip.CompressionLevel.Low;
                    break;

                case CompressionLevel.None:
                    sevenZipCompressionLevel = SevenZip.CompressionLevel.None;
                    break;

                case CompressionLevel.Normal:
                    sevenZipCompressionLevel = SevenZip.CompressionLevel.Normal;
                    break;

                case CompressionLevel.Ultra:
                    sevenZipCompressionLevel = SevenZip.CompressionLevel.Ultra;
                    break;

                default:
                    throw new ArgumentException("unexpected compressionLevel = " + compressionLevel);
            }

            return sevenZipCompressionLevel;
        }

        #endregion
    }
}
