/*
 * Declares archive creation, extraction and listing. The five Compress overloads combine three
 * kinds of input with two kinds of output. The inputs are the whole inputPath, a chosen list of
 * files and directories under it, or a dictionary of named streams. The output is either an
 * archive file path or a Stream. Every Compress overload also takes the same two buffer sizes and
 * the same format and level choices.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou
{
    public interface ILouCompressionManager
    {
        /// <summary>
        /// The simplest form takes no selection list, only inputPath, so the whole input path is
        /// the source.
        /// </summary>
        void Compress(string inputPath, string archiveFile, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel);
        void Compress(string inputPath, List<string> filesAndDirectories, string archiveFile, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel);
        void Compress(string inputPath, List<string> filesAndDirectories, Stream outputStream, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel);
        /// <summary>
        /// Each dictionary entry pairs a string key with a Stream, so content can be supplied
        /// without files on disk.
        /// </summary>
        void Compress(string inputPath, Dictionary<string, Stream> streams, string archiveFile, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel);
        void Compress(string inputPath, Dictionary<string, Stream> streams, Stream outputStream, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel);

        /// <summary>
        /// Only the file-based Extract accepts a ProcessPriorityClass; ExtractViaStream has no
        /// priority setting.
        /// </summary>
        void Extract(string archiveFile, string restorePath, int copyBufferSize, ProcessPriorityClass priority);
        void ExtractViaStream(Stream archiveFileStream, string restorePath, int copyBufferSize);

        /// <summary>
        /// Returns the listing as a StringBuilder, which callers can append to or turn into a
        /// string.
        /// </summary>
        StringBuilder List(string archiveFile);
    }
}
