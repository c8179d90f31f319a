/*
 * Declares archive format and compression level choices and a contract for working with archives.
 * It covers decompressing from a path or a byte array, checking an extraction against its archive,
 * compressing files, streams or a directory, and listing an archive's file names.
 * VerifyDecompression reports what is missing through two out lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Framework.Compression
{
    /// <summary>
    /// Values are numbered explicitly from 0 to 5, and each carries an EnumDescription whose Name
    /// is a short label such as "7z".
    /// </summary>
    public enum OutArchiveFormat
    {
        [EnumDescription(Name = "7z", Description = "")]
        SevenZip = 0,
        [EnumDescription(Name = "Zip", Description = "")]
	    Zip = 1,
        [EnumDescription(Name = "BZip2", Description = "")]
	    BZip2 = 2,
        [EnumDescription(Name = "GZip", Description = "")]
	    GZip = 3,
        [EnumDescription(Name = "Tar", Description = "")]
	    Tar = 4,
        [EnumDescription(Name = "XZ", Description = "")]
	    XZ = 5
    }

    /// <summary>
    /// This has the same member names as the Lou CompressionLevel, but that enum adds Unassigned as
    /// 0, so Normal is 3 here and 4 there; casting between the two by number shifts the level.
    /// </summary>
    public enum CompressionLevel
    {
        None = 0,
        Fast = 1,
        Low = 2,
        Normal = 3,
        High = 4,
        Ultra = 5
    }

    public interface ICompressionManager
    {
        void DecompressFiles(string inputFullpathToArchive, string outputFullpath, params string[] filesToDecompress);

        void DecompressAllFiles(byte[] inputBytes, string outputFullpath, string[] filesToDecompress);

        void DecompressAllFiles(string inputFullpathToArchive, string outputFullpath);

        void DecompressAllFiles(byte[] inputBytes, string outputFullpath);

        bool VerifyDecompression(string inputFullpathToArchive, string outputFullpath, out List<string> missingFiles, out List<string> missingFolders);

        /// <summary>
        /// A call with only strings, such as CompressFiles("a.7z", "x.txt"), binds to this
        /// overload, because a string cannot convert to OutArchiveFormat.
        /// </summary>
        void CompressFiles(string outputFullpath, params string[] filesToCompress);

        void CompressFiles(
            string outputFullpath,
            OutArchiveFormat outArchiveFormat = OutArchiveFormat.SevenZip,
            CompressionLevel compressionLevel = CompressionLevel.Normal,
            params string[] filesToCompress);

        void CompressStreams(
            string outputFullpath,
            Dictionary<string, Stream> streamsToCompress,
            OutArchiveFormat outArchiveFormat = OutArchiveFormat.SevenZip,
            CompressionLevel compressionLevel = CompressionLevel.Normal);

        void CompressDirectory(
            string inputFullpathToArchive,
            string outputFullpath,
            OutArchiveFormat outArchiveFormat = OutArchiveFormat.SevenZip,
            CompressionLevel compressionLevel = CompressionLevel.Normal,
            bool directoryStructure = true);

        ReadOnlyCollection<string> ArchiveFileNames(string inputFullpathToArchive);
    }
}
