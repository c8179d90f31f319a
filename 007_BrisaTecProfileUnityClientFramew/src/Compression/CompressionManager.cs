using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using SevenZip;

namespace BrisaTec.ProfileUnity.Client.Framework.Compression
{
    /// <summary>7z, zip, tar and the other SevenZipSharp formats, read and written through SevenZipSharp.</summary>
    public class CompressionManager : ICompressionManager
    {
        private readonly ILogManager _logManager;

        public CompressionManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        [Log(Args = true)]
        public virtual void DecompressFiles(string inputFullpathToArchive, string outputFullpath, params string[] filesToDecompress)
        {
            // filesToDecompress are entry names inside the archive. Disposing the extractor
            // releases the archive file.
            using (var extractor = new SevenZipExtractor(inputFullpathToArchive))
                extractor.ExtractFiles(outputFullpath, filesToDecompress);
        }

        [Log]
        public virtual void DecompressAllFiles(byte[] inputBytes, string outputFullpath, string[] filesToDecompress)
        {
            // The memory stream must outlive the extractor; the usings dispose them in reverse
            // order.
            using (var stream = new MemoryStream(inputBytes))
            using (var extractor = new SevenZipExtractor(stream))
                extractor.ExtractFiles(outputFullpath, filesToDecompress);
        }

        [Log(Args = true)]
        public virtual void DecompressAllFiles(string inputFullpathToArchive, string outputFullpath)
        {
            using (var extractor = new SevenZipExtractor(inputFullpathToArchive))
                extractor.ExtractArchive(outputFullpath);
        }

        [Log]
        public virtual void DecompressAllFiles(byte[] inputBytes, string outputFullpath)
        {
            using (var stream = new MemoryStream(inputBytes))
            using (var extractor = new SevenZipExtractor(stream))
                extractor.ExtractArchive(outputFullpath);
        }

        /// <summary>
        /// True when every entry of the archive is present under outputFullpath; the missing ones
        /// are listed, files and folders apart (an entry with an extension counts as a file).
        /// </summary>
        [Log(Args = true)]
        public virtual bool VerifyDecompression(string inputFullpathToArchive, string outputFullpath, out List<string> missingFiles, out List<string> missingFolders)
        {
            missingFiles = new List<string>();
            missingFolders = new List<string>();
            // Entry names are relative paths, combined under outputFullpath.
            foreach (var name in ArchiveFileNames(inputFullpathToArchive))
            {
                var path = Path.Combine(outputFullpath, name);
                // An entry counts as present whether a file or a folder exists at that path.
                if (File.Exists(path) || Directory.Exists(path))
                    continue;
                // The split goes by name only. A folder whose name has a dot lands in
                // missingFiles, and a file without an extension lands in missingFolders.
                if (Path.HasExtension(name))
                    missingFiles.Add(path);
                else
                    missingFolders.Add(path);
            }
            _logManager.WriteDebug($"missing files: {missingFiles.Count}, missing folders: {missingFolders.Count}");
            // An archive with no entries verifies as true.
            return missingFiles.Count == 0 && missingFolders.Count == 0;
        }

        public virtual void CompressFiles(string outputFullpath, params string[] filesToCompress)
        {
            // Shortcut: 7z format, Normal level, directory structure kept.
            CompressFiles(outputFullpath, OutArchiveFormat.SevenZip, CompressionLevel.Normal, filesToCompress);
        }

        [Log(Args = true)]
        public virtual void CompressFiles(string outputFullpath, OutArchiveFormat outArchiveFormat = OutArchiveFormat.SevenZip, CompressionLevel compressionLevel = CompressionLevel.Normal, params string[] filesToCompress)
        {
            // Files always keep their directory structure here; only CompressDirectory lets the
            // caller drop it.
            Compressor(outArchiveFormat, compressionLevel, true).CompressFiles(outputFullpath, filesToCompress);
        }

        [Log(Args = true)]
        public virtual void CompressStreams(string outputFullpath, Dictionary<string, Stream> streamsToCompress, OutArchiveFormat outArchiveFormat = OutArchiveFormat.SevenZip, CompressionLevel compressionLevel = CompressionLevel.Normal)
        {
            Compressor(outArchiveFormat, compressionLevel, true).CompressStreamDictionary(streamsToCompress, outputFullpath);
        }

        /// <summary>Without directoryStructure every file is stored under its bare name.</summary>
        [Log(Args = true)]
        public virtual void CompressDirectory(string inputFullpathToArchive, string outputFullpath, OutArchiveFormat outArchiveFormat = OutArchiveFormat.SevenZip, CompressionLevel compressionLevel = CompressionLevel.Normal, bool directoryStructure = true)
        {
            Compressor(outArchiveFormat, compressionLevel, directoryStructure).CompressDirectory(inputFullpathToArchive, outputFullpath);
        }

        [Log(Args = true)]
        public virtual ReadOnlyCollection<string> ArchiveFileNames(string inputFullpathToArchive)
        {
            using (var extractor = new SevenZipExtractor(inputFullpathToArchive))
                return extractor.ArchiveFileNames;
        }

        /// <summary>
        /// A new compressor per call, so settings never carry over between calls.
        /// </summary>
        private static SevenZipCompressor Compressor(OutArchiveFormat outArchiveFormat, CompressionLevel compressionLevel, bool directoryStructure)
        {
            // The framework's enums are mapped to SevenZipSharp's by member name. Each member
            // needs a same-named counterpart, or Enum.Parse throws ArgumentException.
            return new SevenZipCompressor
            {
                ArchiveFormat = (SevenZip.OutArchiveFormat)Enum.Parse(typeof(SevenZip.OutArchiveFormat), outArchiveFormat.ToString()),
                CompressionLevel = (SevenZip.CompressionLevel)Enum.Parse(typeof(SevenZip.CompressionLevel), compressionLevel.ToString()),
                DirectoryStructure = directoryStructure
            };
        }
    }
}
