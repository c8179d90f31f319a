using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.V1;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.SevenZ;
using System;
using System.Text;
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou
{
    /// <summary>
    /// Routes each call by ArchiveFormat: values 1 to 3 go to the 7-Zip classes, ArchiveFormat.Lou
    /// goes to the LZ4-based Lou classes, and anything else throws. Every public method repeats the
    /// same numeric range test, so renumbering the enum changes routing in all of them.
    /// </summary>
    internal class LouCompressionManager : ILouCompressionManager
    {
        readonly ICommandLineManager _commandLineManager;
        readonly ILogManager _logManager;

        /// <summary>
        /// The command line manager is used only by Extract, to run the external 7-Zip extraction.
        /// </summary>
        public LouCompressionManager(ICommandLineManager commandLineManager, ILogManager logManager)
        {
            _commandLineManager = commandLineManager;
            _logManager = logManager;
        }

        /// <summary>
        /// Create a compressed file storing in the root of the archive the directory contents of inputPath
        /// </summary>
        /// <param name="inputPath">The directory containing the files and folders to archive</param>
        /// <param name="archiveFile">The name of the compressed archive file to create</param>
        /// <param name="copyBufferSize">Size of the copy buffer</param>
        /// <param name="compressorBlockSize">Compress this many bytes at a time</param>
        /// <param name="archiveFormat">The archive file type to create</param>
        /// <param name="compressionLevel">The file compression level</param>
        public void Compress(string inputPath, string archiveFile, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            // Get all files recursively.
            var files = Directory.GetFiles(inputPath, "*", SearchOption.AllDirectories);

            // Get all directories, include all directories even it is empty directory.
            var directories = Directory.GetDirectories(inputPath, "*", SearchOption.AllDirectories);

            // Directories are listed alongside files so that empty directories still get an entry
            // in the archive. The Lou path re-sorts this combined list before writing.
            List<string> filesAndDirectories = files.Concat(directories).ToList();

            // Directory.GetFiles and GetDirectories return paths that begin with inputPath, which
            // is what lets each entry be stored relative to it.
            Compress(inputPath, filesAndDirectories, archiveFile, copyBufferSize, compressorBlockSize, archiveFormat, compressionLevel);
        }

        /// <summary>
        /// Create a compressed file containing the listed files and directories
        /// </summary>
        /// <param name="inputPath">The path to the input files and directories that forms the start of the relative path in each of the filesAndDirectories entries</param>
        /// <param name="filesAndDirectories">An array of absolute paths to the files that are to be compressed.  The inputPath provides the starting portion of the path to use as a relative path in the compressed archive</param>
        /// <param name="archiveFile">The name of the compressed archive file to create</param>
        /// <param name="copyBufferSize">Size of the copy buffer</param>
        /// <param name="compressorBlockSize">Compress this many bytes at a time</param>
        /// <param name="archiveFormat">The archive file type to create</param>
        /// <param name="compressionLevel">The file compression level</param>
        [Log(Args = true)]
        public virtual void Compress(string inputPath, List<string> filesAndDirectories, string archiveFile, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            // Reading Count throws on a null list before dispatch, so a null list never reaches
            // LouCompressor's own null check.
            _logManager.WriteDebug($"filesAndDirectories.Count : {filesAndDirectories.Count}");

            // copyBufferSize, compressorBlockSize and inputPath are used only by the Lou format;
            // the 7-Zip compressor is not given them.
            if ((int)archiveFormat >= 1 && (int)archiveFormat <= 3)
            {
                var sevenZCompressor = new LouSevenZCompressor();
                sevenZCompressor.Compress(filesAndDirectories, archiveFile, archiveFormat, compressionLevel);
            }
            else if (archiveFormat == ArchiveFormat.Lou)
            {
                var louCompressor = new LouCompressor();
                louCompressor.Compress(inputPath, filesAndDirectories, archiveFile, compressionLevel, copyBufferSize, compressorBlockSize);
            }
            else
                throw new Exception("unexpected archiveFormat = " + archiveFormat);
        }

        /// <summary>
        /// Create a compressed file containing the listed files and directories
        /// </summary>
        /// <param name="inputPath">The path to the input files and directories that forms the start of the relative path in each of the filesAndDirectories entries</param>
        /// <param name="filesAndDirectories">An array of absolute paths to the files that are to be compressed.  The inputPath provides the starting portion of the path to use as a relative path in the compressed archive</param>
        /// <param name="outputArchiveStream">The stream to write the compressed archive file into</param>
        /// <param name="copyBufferSize">Size of the copy buffer</param>
        /// <param name="compressorBlockSize">Compress this many bytes at a time</param>
        /// <param name="archiveFormat">The archive file type to create</param>
        /// <param name="compressionLevel">The file compression level</param>
        [Log(Args = true)]
        public virtual void Compress(string inputPath, List<string> filesAndDirectories, Stream outputArchiveStream, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            _logManager.WriteDebug($"filesAndDirectories.Count : {filesAndDirectories.Count}");

            if ((int)archiveFormat >= 1 && (int)archiveFormat <= 3)
            {
                var compressor = new LouSevenZCompressor();
                compressor.Compress(filesAndDirectories, outputArchiveStream, archiveFormat, compressionLevel);
            }
            else if (archiveFormat == ArchiveFormat.Lou)
            {
                var louCompressor = new LouCompressor();
                // LouCompressor writes through a BinaryWriter that it disposes, and disposing a
                // BinaryWriter closes its stream. For the Lou format, outputArchiveStream is
                // therefore closed when this returns.
                louCompressor.Compress(inputPath, filesAndDirectories, outputArchiveStream, compressionLevel, copyBufferSize, compressorBlockSize);
            }
            else
                throw new Exception("unexpected archiveFormat = " + archiveFormat);
        }

        /// <summary>
        /// Create an archive file containing the specified input streams
        /// </summary>
        /// <param name="inputPath">The path to the input streams that forms the start of the relative path in each of the streams key entries</param>
        /// <param name="streams">An array of Stream objects, the stream key must be an existing absolute path for the inputPath value to be used to create relative paths in the archived entries </param>
        /// <param name="archiveFile">The name of the compressed archive file to create</param>
        /// <param name="copyBufferSize">Size of the copy buffer</param>
        /// <param name="compressorBlockSize">Compress this many bytes at a time</param>
        /// <param name="archiveFormat">The archive file type to create</param>
        /// <param name="compressionLevel">The file compression level</param>
        [Log(Args = true)]
        public virtual void Compress(string inputPath, Dictionary<string, Stream> streams, string archiveFile, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            // Streams are keyed by absolute path. For Lou, the key is both the lookup for its
            // stream and, once made relative to inputPath, the entry name.
            if ((int)archiveFormat >= 1 && (int)archiveFormat <= 3)
            {
                var compressor = new LouSevenZCompressor();
                compressor.Compress(streams, archiveFile, archiveFormat, compressionLevel);
            }
            else if (archiveFormat == ArchiveFormat.Lou)
            {
                var louCompressor = new LouCompressor();
                louCompressor.Compress(inputPath, streams, archiveFile, compressionLevel, copyBufferSize, compressorBlockSize);
            }
            else
                throw new Exception("unexpected archiveFormat = " + archiveFormat);
        }

        /// <summary>
        /// Create an archive output stream containing the specified input streams
        /// </summary>
        /// <param name="inputPath">The path to the input streams that forms the start of the relative path in each of the streams key entries</param>
        /// <param name="inputStreams">An array of Stream objects, the stream key must be an existing absolute path for the inputPath value to be used to create relative paths in the archived entries </param>
        /// <param name="outputStream">The stream that the compressed data is written to</param>
        /// <param name="copyBufferSize">Size of the copy buffer</param>
        /// <param name="compressorBlockSize">Compress this many bytes at a time</param>
        /// <param name="archiveFormat">The archive file type to create</param>
        /// <param name="compressionLevel">The file compression level</param>
        [Log(Args = true)]
        public virtual void Compress(string inputPath, Dictionary<string, Stream> inputStreams, Stream outputStream, int copyBufferSize, int compressorBlockSize, ArchiveFormat archiveFormat, CompressionLevel compressionLevel)
        {
            if ((int)archiveFormat >= 1 && (int)archiveFormat <= 3)
            {
                var compressor = new LouSevenZCompressor();
                compressor.Compress(inputStreams, outputStream, archiveFormat, compressionLevel);
            }
            else if (archiveFormat == ArchiveFormat.Lou)
            {
                var louCompressor = new LouCompressor();
                // As with the Lou stream overload above, outputStream is closed on return for the
                // Lou format.
                louCompressor.Compress(inputPath, inputStreams, outputStream, compressionLevel, copyBufferSize,
                    compressorBlockSize);
            }
            else
                throw new Exception("unexpected archiveFormat = " + archiveFormat);
        }

        [Log(Args = true)]
        public virtual void Extract(string archiveFile, string restorePath, int copyBufferSize, ProcessPriorityClass priority)
        {
            // The file is opened with read access and FileStream's default read sharing, which
            // still lets the external 7-Zip process open the same file by path while this handle
            // is held.
            using (var archive = new FileStream(archiveFile, FileMode.Open, FileAccess.Read))
            {
                ArchiveFormat archiveFormat;
                ArchiveVersion archiveVersion;
                Signature.Detect(archive, out archiveFormat, out archiveVersion);

                if ((int)archiveFormat >= 1 && (int)archiveFormat <= 3)
                {
                    var extractor = new LouSevenZExtractor();
                    // The 7-Zip formats are extracted by an external process that is given the
                    // archive path, not this stream, and that runs at the requested priority.
                    // Priority has no effect on the Lou path.
                    int rtn7zExe = extractor.ExtractVia7Zexe(_commandLineManager, restorePath, archiveFile, priority);
                    if (rtn7zExe == 0)
                    {
                        _logManager.WriteInfo("extract successful");
                        return;
                    }
                    throw new Exception("7-Zip extraction failed, exit code = " + rtn7zExe);
                }
                else if (archiveFormat == ArchiveFormat.Lou)
                {
                    // Only V1 of the Lou format can be read; any other version throws.
                    if (archiveVersion == ArchiveVersion.V1)
                    {
                        var extractor = new LouExtractor();
                        extractor.Extract(archive, restorePath, copyBufferSize);
                    }
                    else
                        throw new Exception("unexpected archiveVersion = " + archiveVersion);
                }
                else
                    throw new Exception("unexpected archiveFormat = " + archiveFormat);
            }
        }

        /// <summary>
        /// Extract the contents of a compressed archive containing zero or more files and directories to restorePath.
        /// </summary>
        /// <param name="archiveFileStream">The stream to the compressed data</param>
        /// <param name="restorePath">The local path where the archive is to be extracted to</param>
        /// <param name="copyBufferSize">Size of the copy buffer</param>
        public virtual void ExtractViaStream(Stream archiveFileStream, string restorePath, int copyBufferSize)
        {
            ArchiveFormat archiveFormat;
            ArchiveVersion archiveVersion;
            Signature.Detect(archiveFileStream, out archiveFormat, out archiveVersion);

            // Unlike Extract, 7-Zip formats here are extracted in process from the stream, which
            // needs no file path.
            if ((int)archiveFormat >= 1 && (int)archiveFormat <= 3)
            {
                var extractor = new LouSevenZExtractor();
                extractor.Extract(archiveFileStream, restorePath);
            }
            else if (archiveFormat == ArchiveFormat.Lou)
            {
                if (archiveVersion == ArchiveVersion.V1)
                {
                    var extractor = new LouExtractor();
                    extractor.Extract(archiveFileStream, restorePath, copyBufferSize);
                }
                else
                    throw new Exception("unexpected archiveVersion = " + archiveVersion);
            }
            else
                throw new Exception("unexpected archiveFormat = " + archiveFormat);
        }

        /// <summary>
        /// Extract list of attributes of in a compressed archive.
        /// </summary>
        /// <param name="archiveFile">The archived file</param>
        public StringBuilder List(string archiveFile)
        {
            using (var archive = new FileStream(archiveFile, FileMode.Open, FileAccess.Read))
            {
                ArchiveFormat archiveFormat;
                ArchiveVersion archiveVersion;
                Signature.Detect(archive, out archiveFormat, out archiveVersion);

                // Only Lou archives carry a manifest that can be listed here. The 7-Zip formats
                // are rejected with NotSupportedException rather than a general Exception.
                if ((int)archiveFormat >= 1 && (int)archiveFormat <= 3)
                {
                    throw new NotSupportedException("listing is not supported for archiveFormat = " + archiveFormat);
                }
                else if (archiveFormat == ArchiveFormat.Lou)
                {
                    if (archiveVersion == ArchiveVersion.V1)
                    {
                        var extractor = new LouExtractor();
                        return extractor.List(archive);
                    }
                    else
                        throw new Exception("unexpected archiveVersion = " + archiveVersion);
                }
                else
                    throw new Exception("unexpected archiveFormat = " + archiveFormat);
            }
        }
    }
}
