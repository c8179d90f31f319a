/*
 * Reads a Lou archive from a seekable stream and either lists its entries or restores them to
 * disk. Both paths read the Header first, then ManifestEntry records until the stream reaches
 * Header.FilePosition. After the manifest, the compressed data of each file entry follows in
 * manifest order, and directories store no data. Extract walks the manifest, skips entries that
 * would land outside restorePath, recreates folders and files, and reapplies the stored times and
 * attributes. Both methods dispose the BinaryReader, which also closes the given stream.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.V1
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;

    using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
    using BrisaTec.ProfileUnity.Client.Framework.Compression.Lz4;

    internal class LouExtractor
    {
        #region Public Methods

        /// <summary>
        /// Returns one line per entry, the path followed by its original size in whole kilobytes,
        /// sorted with the default string comparer. The data after the manifest is never read.
        /// </summary>
        public StringBuilder List(Stream stream)
        {
            var items = new List<string>();

            using (var binaryReader = new BinaryReader(stream))
            {
                // Rewinds so that Header.Read starts at byte 0 wherever the caller left the
                // stream, e.g. just after Signature.Detect.
                stream.Position = 0;

                var archive = new Archive();
                archive.Header = Header.Read(binaryReader);

                while (binaryReader.BaseStream.Position < archive.Header.FilePosition)
                {
                    var manifestEntry = ManifestEntry.Read(binaryReader);
                    archive.Manifest.Add(manifestEntry);
                    // Integer division truncates, so an entry of 1500 bytes shows as 1KB and one
                    // under 1024 bytes as 0KB.
                    items.Add(manifestEntry.RelativeFileNameAndPath + " " + (manifestEntry.OriginalSize / 1024).ToString() + "KB" );
                }
            }

            items = items.OrderBy(x => x).ToList();

            var result = new StringBuilder();
            foreach (var item in items)
            {
                result.AppendLine(item);
            }


            return result;
        }

        /// <summary>
        /// copyBufferSize is passed to every file copy. Trailing content after the last entry makes
        /// the method throw at the very end, after all files have been written.
        /// </summary>
        public void Extract(Stream stream, string restorePath, int copyBufferSize)
        {
            using (var binaryReader = new BinaryReader(stream))
            {
                stream.Position = 0;

                var archive = new Archive();
                archive.Header = Header.Read(binaryReader);

                while (binaryReader.BaseStream.Position < archive.Header.FilePosition)
                {
                    var manifestEntry = ManifestEntry.Read(binaryReader);
                    archive.Manifest.Add(manifestEntry);
                }

                // The whole manifest must be read before this loop, because the data blocks start
                // right after it and are consumed in the same order.
                foreach (var manifestEntry in archive.Manifest)
                {
                    var restoreFile = Path.Combine(restorePath, manifestEntry.RelativeFileNameAndPath);

                    // Entries that resolve outside restorePath are not written. For files, the
                    // data block is skipped by CompressedSize so the following entry's data stays
                    // aligned.
                    if (!IsWithinFolder(restorePath, restoreFile))
                    {
                        if (!manifestEntry.IsDirectory)
                        {
                            binaryReader.BaseStream.Position += manifestEntry.CompressedSize; //move file pointer to next file
                        }

                        continue;
                    }

                    if (manifestEntry.IsDirectory)
                    {
                        if (!Directory.Exists(restoreFile))
                        {
                            Directory.CreateDirectory(restoreFile);
                        }

                        var directoryInfo = new DirectoryInfo(restoreFile);
                        // The parent's last write time is captured once the directory exists and
                        // written back after the directory's own time and attributes are set.
                        DateTime? parentWriteDateTime = null;
                        try
                        {
                            parentWriteDateTime = directoryInfo.Parent != null ? (DateTime?)directoryInfo.Parent.LastWriteTimeUtc : null;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            directoryInfo.LastWriteTimeUtc = manifestEntry.LastWriteTimeUtc;
                            // Failures setting the time or the attributes are ignored, so
                            // extraction carries on with the next entry.
                            directoryInfo.Attributes = (FileAttributes)manifestEntry.Attributes;
                        }
                        catch
                        {
                        }

                        if (directoryInfo.Parent != null && parentWriteDateTime != null)
                        {
                            try
                            {
                                directoryInfo.Parent.LastWriteTimeUtc = (DateTime)parentWriteDateTime;
                            }
                            catch (IOException)
                            {
                            }
                            catch (ArgumentException)
                            {
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        // The null-coalescing operator covers the null that GetDirectoryName
                        // returns for a root path.
                        var folderPath = Path.GetDirectoryName(restoreFile) ?? "";
                        if (!Directory.Exists(folderPath))
                        {
                            Directory.CreateDirectory(folderPath);
                        }

                        // The folder's time is read before the file is written, so it can be
                        // restored after creating the file changes it.
                        DateTime? parentWriteDateTime = null;
                        var folderInfo = new DirectoryInfo(folderPath);
                        try
                        {
                            parentWriteDateTime = folderInfo.LastWriteTimeUtc;
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // Saved so that a retry can re-read this entry's data from its start,
                            // and so that a second failure can jump past it by CompressedSize.
                            var position = binaryReader.BaseStream.Position;
                            try
                            {
                                Lz4DecompressFile(binaryReader.BaseStream, restoreFile, manifestEntry.OriginalSize, copyBufferSize);
                            }
                            catch
                            {
                                //retry with write attribute change in case it is a read only file
                                try
                                {
                                    binaryReader.BaseStream.Position = position;
                                    new FileInfo(restoreFile).Attributes = FileAttributes.Normal;
                                    Lz4DecompressFile(binaryReader.BaseStream, restoreFile, manifestEntry.OriginalSize, copyBufferSize);
                                }
                                catch
                                {
                                    binaryReader.BaseStream.Position = position + manifestEntry.CompressedSize; //reset file pointer to next file
                                }
                            }

                            // Set after the content is written, because writing would replace the
                            // restored time.
                            var fileInfo = new FileInfo(restoreFile);
                            try
                            {
                                fileInfo.LastWriteTimeUtc = manifestEntry.LastWriteTimeUtc;
                                fileInfo.Attributes = (FileAttributes)manifestEntry.Attributes;
                            }
                            catch
                            {
                            }
                        }
                        catch (IOException)
                        {
                        }

                        try
                        {
                            if (parentWriteDateTime != null)
                            {
                                folderInfo.LastWriteTimeUtc = (DateTime)parentWriteDateTime;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // PeekChar returns -1 only at the end of the stream, so any remaining bytes mean
                // the manifest and the data did not cover the whole archive.
                if (binaryReader.PeekChar() != -1)
                {
                    throw new Exception("not at end of file!");
                }
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Compares normalized absolute paths case-insensitively. The separator appended to the
        /// base stops sibling names from matching: with base C:\r, C:\r\a is accepted, while
        /// C:\rx\a and C:\r\..\x, which resolves to C:\x, are rejected. An empty base means the
        /// current directory.
        /// </summary>
        private static bool IsWithinFolder(string basePath, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return string.Equals(full, baseFull, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file. The copy receives the entry's OriginalSize
        /// as its length and the caller's buffer size.
        /// </summary>
        private static void Lz4DecompressFile(Stream inputStream, string restoreFile, long length, int copyBufferSize)
        {
            using (var lz4Stream = new Lz4Stream(inputStream, CompressionMode.Decompress, false, false, 1024*1024))
            {
                using (var fileStream = new FileStream(restoreFile, FileMode.Create, FileAccess.Write))
                {
                    lz4Stream.CopyTo(fileStream, length, copyBufferSize);
                }
            }
        }
        #endregion
    }
}
