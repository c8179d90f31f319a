using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lz4;

namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.V1
{
    /// <summary>
    /// Archive tool used to manage LZ4 compressed archives containing zero or more named files with their associated attributes (e.g. timestamps, directories, etc)
    /// </summary>
    internal class LouCompressor
    {
        /// <summary>
        /// Create an archive file containing the directory contents of inputPath
        /// </summary>
        /// <param name="inputPath">The directory containing the contents to archive</param>
        /// <param name="inputFilesAndDirectories">An array of the files and directories to be stored relative to the inputPath</param>
        /// <param name="archiveFile">The compress archive file to create</param>
        /// <param name="compressionLevel">The type of compression to use</param>
        /// <param name="copyBufferSize">How many bytes to read/write together when compressing</param>
        /// <param name="compressorBlockSize">How many bytes to compress together when compressing</param>
        public void Compress(string inputPath, IEnumerable<string> inputFilesAndDirectories, string archiveFile, CompressionLevel compressionLevel, int copyBufferSize, int compressorBlockSize)
        {
            // FileMode.Create replaces any existing file of the same name.
            using (var outputFileStream = new FileStream(archiveFile, FileMode.Create, FileAccess.Write))
            {
                Compress(inputPath, inputFilesAndDirectories, outputFileStream, compressionLevel, copyBufferSize, compressorBlockSize);
            }
        }

        /// <summary>
        /// Create an archive file containing the directory contents of inputPath
        /// </summary>
        /// <param name="inputPath">The directory containing the contents to archive</param>
        /// <param name="inputFilesAndDirectories">An array of the files and directories to be stored relative to the inputPath</param>
        /// <param name="outputFileStream">The stream to write the compressed archive file into</param>
        /// <param name="compressionLevel">The type of compression to use</param>
        /// <param name="copyBufferSize">How many bytes to read/write together when compressing</param>
        /// <param name="compressorBlockSize">How many bytes to compress together when compressing</param>
        public void Compress(string inputPath, IEnumerable<string> inputFilesAndDirectories, Stream outputFileStream, CompressionLevel compressionLevel, int copyBufferSize, int compressorBlockSize)
        {
            // Every level other than High uses the default LZ4 mode.
            var lz4HighCompression = compressionLevel == CompressionLevel.High;

            var manifestEntries = new List<ManifestEntry>();

            // Disposing the BinaryWriter also closes outputFileStream, including a stream passed
            // in by the caller. The stream must be seekable, since the header and manifest are
            // written out of order.
            using (var outputBinaryWriter = new BinaryWriter(outputFileStream))
            {
                // Layout: a 24-byte header at offset 0, then the manifest from offset 24, then the
                // LZ4 data of each file entry back to back in manifest order, with directories
                // contributing no data. The header is written last because it holds the offset
                // where the manifest ends and the data begins.
                var header = new Header();

                // Allow room in the archive for the header block
                outputFileStream.Position += 24L;

                // A null list yields an archive holding only the header and an empty manifest.
                // Descending order puts each path ahead of its parent directory, because a path
                // sorts after any shorter path that is its prefix.
                if (inputFilesAndDirectories != null)
                {
                    // Order the entries by descending path
                    inputFilesAndDirectories = inputFilesAndDirectories.OrderByDescending((x) => x);

                    // For each file and directory, add an entry to the archive manifest
                    foreach (var fullPath in inputFilesAndDirectories)
                    {
                        var manifestEntry = new ManifestEntry();

                        var file = new FileInfo(fullPath);

                        // FileInfo.Length throws for a directory, so directories are recorded with
                        // size zero and are never compressed.
                        if ((file.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            manifestEntry.IsDirectory = true;
                            manifestEntry.OriginalSize = 0;
                        }
                        else
                        {
                            manifestEntry.IsDirectory = false;
                            manifestEntry.OriginalSize = file.Length;
                        }

                        manifestEntry.Attributes = (int)file.Attributes;
                        manifestEntry.LastWriteTimeUtc = file.LastWriteTimeUtc;
                        manifestEntry.RelativeFileNameAndPath = ToRelativePath(inputPath, fullPath);
                        manifestEntry.TempFile = fullPath;

                        manifestEntries.Add(manifestEntry);

                        // This first write has no compressed size yet and only reserves the space.
                        // ManifestEntry.Write must emit the same number of bytes whatever
                        // CompressedSize holds, or the rewrite from offset 24 below would run into
                        // the compressed data.
                        manifestEntry.Write(outputBinaryWriter);
                    }
                }

                // Remember where the end of the archive is
                header.FilePosition = outputFileStream.Position;

                // Move the header to the beginning of the file
                outputFileStream.Position = 0;
                header.Write(outputBinaryWriter);

                // Move to the end of the archive
                outputFileStream.Position = header.FilePosition;

                // Second loop compresses each file and records how many bytes were written for it
                foreach (var manifestEntry in manifestEntries)
                {
                    if (manifestEntry.IsDirectory == false)
                    {
                        // The compressed size is the change in output position, so nothing else
                        // may write to outputFileStream while an entry is being compressed.
                        var compressedSize = Lz4CompressFile(manifestEntry.TempFile, outputFileStream, copyBufferSize, lz4HighCompression, compressorBlockSize);

                        manifestEntry.CompressedSize = compressedSize;
                    }
                }

                // Back to the start of the manifest
                outputFileStream.Position = 24L;

                // Third loop to re-write the manifestEntries values.  This time we have the number of bytes that the file took up in the compressed file, so we know the compressed size
                foreach (var manifestEntry in manifestEntries)
                {
                    manifestEntry.Write(outputBinaryWriter);
                }
            }
        }

        /// <summary>
        /// Create an archive file containing the specified input streams
        /// </summary>
        /// <param name="inputPath">The directory root associated with the key values contained in streams.  Any key that starts with inputPath will have the after bit written relative to the archive, e.g. for inputPath ='C:\Temp' and a key of 'C:\Temp\SubDir1\File2.jpg' the written relative path will be 'SubDir1\File2.jpg' in the archive</param>
        /// <param name="streams">An array of Stream objects, that will be used to generate the file paths relative to the inputPath values that belong in the archive</param>
        /// <param name="archiveFile">The archive file to create</param>
        /// <param name="compressionLevel">The type of compression to use</param>
        /// <param name="copyBufferSize">How many bytes to read/write together when compressing</param>
        /// <param name="compressorBlockSize">How many bytes to compress together when compressing</param>
        public void Compress(string inputPath, Dictionary<string, Stream> streams, string archiveFile, CompressionLevel compressionLevel, int copyBufferSize, int compressorBlockSize)
        {
            using (var outputFileStream = new FileStream(archiveFile, FileMode.Create, FileAccess.Write))
            {
                Compress(inputPath, streams, outputFileStream, compressionLevel, copyBufferSize, compressorBlockSize);
            }
        }

        /// <summary>
        /// Create an archive output stream containing the specified input streams
        /// </summary>
        /// <param name="inputPath">The directory root associated with the key values contained in streams.  Any key that starts with inputPath will have the after bit written relative to the archive, e.g. for inputPath ='C:\Temp' and a key of 'C:\Temp\SubDir1\File2.jpg' the written relative path will be 'SubDir1\File2.jpg' in the archive</param>
        /// <param name="streams">An array of Stream objects, that will be used to generate the file paths relative to the inputPath values that belong in the archive</param>
        /// <param name="outputFileStream">The stream to write the compressed archive file into</param>
        /// <param name="compressionLevel">The type of compression to use</param>
        /// <param name="copyBufferSize">How many bytes to read/write together when compressing</param>
        /// <param name="compressorBlockSize">How many bytes to compress together when compressing</param>
        public void Compress(string inputPath, Dictionary<string, Stream> streams, Stream outputFileStream, CompressionLevel compressionLevel, int copyBufferSize, int compressorBlockSize)
        {
            var lz4HighCompression = compressionLevel == CompressionLevel.High;

            var manifestEntries = new List<ManifestEntry>();

            using (var outputBinaryWriter = new BinaryWriter(outputFileStream))
            {
                var header = new Header();

                // Allow room in the archive for the header block
                outputFileStream.Position += 24L;

                // First loop, for each input stream, get it into the archive manifest
                foreach (var file in streams)
                {
                    // Get the full path from the input path
                    var fullPath = file.Key;

                    var manifestEntry = new ManifestEntry();
                    manifestEntry.IsDirectory = false;
                    // OriginalSize records the whole Length while the copy reads from the stream's
                    // current position, so each stream is expected at position zero for the two to
                    // agree.
                    manifestEntry.OriginalSize = file.Value.Length;
                    manifestEntry.CompressedSize = 0;

                    // This is a normal file and never a directory, so the file attributes 'System.IO.FileAttributes.Normal' (128, 0x80) value is forced here.  This value should never be assigned along with any other attribute value
                    manifestEntry.Attributes = (int)System.IO.FileAttributes.Normal;

                    // Not returned, force a value
                    manifestEntry.LastWriteTimeUtc = DateTime.Now;

                    // The dictionary key does double duty: made relative, it becomes the entry
                    // name, and kept in TempFile, it looks the stream up again in the second loop.
                    manifestEntry.RelativeFileNameAndPath = ToRelativePath(inputPath, file.Key);
                    manifestEntry.TempFile = fullPath;

                    manifestEntries.Add(manifestEntry);

                    manifestEntry.Write(outputBinaryWriter);
                }

                // Remember where the end of the archive is
                header.FilePosition = outputFileStream.Position;

                // Move the header to the beginning of the file
                outputFileStream.Position = 0;
                header.Write(outputBinaryWriter);

                // Move to the end of the archive
                outputFileStream.Position = header.FilePosition;

                // Second loop compresses each stream and records how many bytes were written for it
                foreach (var manifestEntry in manifestEntries)
                {
                    var compressedSize = Lz4CompressFile(streams[manifestEntry.TempFile], outputFileStream, copyBufferSize, lz4HighCompression, compressorBlockSize);

                    manifestEntry.CompressedSize = compressedSize;
                }

                // Back to the start of the manifest
                outputFileStream.Position = 24L;

                // Third loop to re-write the manifestEntries values.  This time we have the number of bytes that the file took up in the compressed file, so we know the compressed size
                foreach (var manifestEntry in manifestEntries)
                {
                    manifestEntry.Write(outputBinaryWriter);
                }
            }
        }


        /// <summary>
        /// If the path contains inputPath plus a trailing directory separator (backslash on
        /// Windows), ignoring case, that many characters are cut from the start of the path. For
        /// example, inputPath "C:\Temp" and "C:\Temp\Sub\a.txt" give "Sub\a.txt". Any other path
        /// is returned unchanged and so is stored absolute.
        /// </summary>
        static string ToRelativePath(string inputPath, string inputFileOrDirectory)
        {
            var separator = Path.DirectorySeparatorChar.ToString();
            if (inputFileOrDirectory.ToLowerInvariant().Contains(inputPath.EndsWith(separator) ? inputPath.ToLowerInvariant() : inputPath.ToLowerInvariant() + separator))
            {
                return inputFileOrDirectory.Substring((inputPath.EndsWith(separator) ? inputPath : inputPath + separator).Length);
            }

            return inputFileOrDirectory;
        }

        static long Lz4CompressFile(string inputFile, Stream outputStream, int copyBufferSize, bool lz4HighCompression, int lz4BlockSize)
        {
            var startPosition = outputStream.Position;

            // Open the file and compress the content
            using (var inputFileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
            {
                using (var lz4Stream = new Lz4Stream(outputStream, CompressionMode.Compress, false, lz4HighCompression, lz4BlockSize))
                {
                    inputFileStream.CopyTo(lz4Stream, copyBufferSize);
                }
            }

            // Measured after the Lz4Stream is disposed, so whatever it writes on disposal is
            // counted in this entry's size.
            var totalBytes = outputStream.Position - startPosition;

            return totalBytes;
        }

        /// <summary>
        /// Copies from the stream's current position to its end. The input stream is not disposed
        /// here.
        /// </summary>
        static long Lz4CompressFile(Stream inputStream, Stream outputStream, int copyBufferSize, bool lz4HighCompression, int lz4BlockSize)
        {
            var startPosition = outputStream.Position;

            using (var lz4Stream = new Lz4Stream(outputStream, CompressionMode.Compress, false, lz4HighCompression, lz4BlockSize))
            {
                inputStream.CopyTo(lz4Stream, copyBufferSize);
            }

            var totalBytes = outputStream.Position - startPosition;

            return totalBytes;
        }
    }
}
