// Stand-in for SevenZipSharp: SevenZipCompressor, SevenZipExtractor and their enums, as 007
// calls them; the archive work is done by the 7z program (p7zip-full), found on PATH or named by
// the SEVENZIP_EXE environment variable.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SevenZip
{
    public enum OutArchiveFormat { SevenZip, Zip, GZip, BZip2, Tar, XZ }

    public enum CompressionLevel { None, Fast, Low, Normal, High, Ultra }

    public class SevenZipException : Exception
    {
        public SevenZipException(string message) : base(message) { }
    }

    internal static class SevenZipTool
    {
        public static string Run(string workingDirectory, params string[] args)
        {
            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("SEVENZIP_EXE") ?? "7z")
            {
                Arguments = string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")),
                WorkingDirectory = workingDirectory ?? Environment.CurrentDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode > 1)
                    throw new SevenZipException("7z exited with " + process.ExitCode + ": " + error.Result + output);
                return output;
            }
        }

        public static string TempDirectory()
        {
            var path = Path.Combine(Path.GetTempPath(), "sevenzip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string TempFileFrom(Stream stream)
        {
            var file = Path.Combine(Path.GetTempPath(), "sevenzip-" + Guid.NewGuid().ToString("N"));
            using (var output = File.Create(file))
                stream.CopyTo(output);
            return file;
        }
    }

    public class SevenZipCompressor
    {
        public OutArchiveFormat ArchiveFormat { get; set; } = OutArchiveFormat.SevenZip;
        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Normal;
        /// <summary>Keep the folders below the files' common folder (CompressDirectory: the folder given); when false only file names are stored.</summary>
        public bool DirectoryStructure { get; set; } = true;
        public bool FastCompression { get; set; }

        public void CompressFiles(string archiveName, params string[] fileFullNames)
        {
            var files = fileFullNames.Where(f => f != "").Select(Path.GetFullPath).ToArray();
            Compress(archiveName, DirectoryStructure ? CommonFolder(files) : null, files);
        }

        /// <summary>Entries are named relative to root (a folder is added with all it holds, empty ones too).</summary>
        private void Compress(string archiveName, string root, string[] files)
        {
            var args = new List<string> { "a" };
            args.AddRange(Switches());
            if (!DirectoryStructure)
                args.Add("-spf-");
            args.Add(Path.GetFullPath(archiveName));
            args.AddRange(files.Select(f => root == null ? f : f.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar)));
            if (File.Exists(archiveName))
                File.Delete(archiveName);
            if (files.Length == 0)
            {
                // No names would make 7z add its whole working folder: an empty archive is made
                // from an empty folder instead.
                var empty = SevenZipTool.TempDirectory();
                try
                {
                    SevenZipTool.Run(empty, args.ToArray());
                }
                finally
                {
                    Directory.Delete(empty, true);
                }
                return;
            }
            SevenZipTool.Run(root, args.ToArray());
        }

        public void CompressFiles(Stream archiveStream, params string[] fileFullNames)
        {
            var temp = Path.Combine(SevenZipTool.TempDirectory(), "archive");
            try
            {
                CompressFiles(temp, fileFullNames);
                using (var input = File.OpenRead(temp))
                    input.CopyTo(archiveStream);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(temp), true);
            }
        }

        public void CompressDirectory(string directory, string archiveName)
        {
            var folder = Path.GetFullPath(directory);
            if (DirectoryStructure)
                Compress(archiveName, folder, Directory.GetFileSystemEntries(folder));
            else
                CompressFiles(archiveName, Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
        }

        /// <summary>Each key is the entry's name in the archive, each stream its content.</summary>
        public void CompressStreamDictionary(Dictionary<string, Stream> streamDictionary, string archiveName)
        {
            var folder = SevenZipTool.TempDirectory();
            try
            {
                foreach (var entry in streamDictionary)
                {
                    var file = Path.Combine(folder, entry.Key.Replace('\\', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    using (var output = File.Create(file))
                        entry.Value?.CopyTo(output);
                }
                var args = new List<string> { "a" };
                args.AddRange(Switches());
                args.Add(Path.GetFullPath(archiveName));
                args.AddRange(streamDictionary.Keys.Select(k => k.Replace('\\', Path.DirectorySeparatorChar)));
                if (File.Exists(archiveName))
                    File.Delete(archiveName);
                SevenZipTool.Run(folder, args.ToArray());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        public void CompressStreamDictionary(Dictionary<string, Stream> streamDictionary, Stream archiveStream)
        {
            var temp = Path.Combine(SevenZipTool.TempDirectory(), "archive");
            try
            {
                CompressStreamDictionary(streamDictionary, temp);
                using (var input = File.OpenRead(temp))
                    input.CopyTo(archiveStream);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(temp), true);
            }
        }

        private IEnumerable<string> Switches()
        {
            var type = new Dictionary<OutArchiveFormat, string>
            {
                { OutArchiveFormat.SevenZip, "7z" }, { OutArchiveFormat.Zip, "zip" }, { OutArchiveFormat.GZip, "gzip" },
                { OutArchiveFormat.BZip2, "bzip2" }, { OutArchiveFormat.Tar, "tar" }, { OutArchiveFormat.XZ, "xz" }
            };
            var level = new Dictionary<CompressionLevel, int>
            {
                { CompressionLevel.None, 0 }, { CompressionLevel.Fast, 1 }, { CompressionLevel.Low, 3 },
                { CompressionLevel.Normal, 5 }, { CompressionLevel.High, 7 }, { CompressionLevel.Ultra, 9 }
            };
            yield return "-t" + type[ArchiveFormat];
            // Here FastCompression lowers any level above Fast to -mx1, whereas in SevenZipSharp
            // it only skips the progress events and leaves the compression level as set.
            yield return "-mx" + (FastCompression && CompressionLevel > CompressionLevel.Fast ? 1 : level[CompressionLevel]);
            yield return "-y";
        }

        private static string CommonFolder(string[] files)
        {
            if (files.Length == 0)
                return null;
            var folder = files.Length == 1 ? Path.GetDirectoryName(files[0]) : files[0];
            while (folder != null && !files.All(f => f.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)))
                folder = Path.GetDirectoryName(folder);
            return folder;
        }
    }

    public class SevenZipExtractor : IDisposable
    {
        private readonly string _archive;
        private readonly bool _temporary;

        public SevenZipExtractor(string archiveFullName)
        {
            _archive = Path.GetFullPath(archiveFullName);
        }

        public SevenZipExtractor(Stream archiveStream)
        {
            _archive = SevenZipTool.TempFileFrom(archiveStream);
            _temporary = true;
        }

        /// <summary>The entries' paths, folders included, as listed by 7z.</summary>
        public ReadOnlyCollection<string> ArchiveFileNames
        {
            get
            {
                var output = SevenZipTool.Run(null, "l", "-slt", "-ba", _archive);
                return output.Split('\n').Select(l => l.TrimEnd('\r'))
                    .Where(l => l.StartsWith("Path = ")).Select(l => l.Substring(7)).ToList().AsReadOnly();
            }
        }

        public void ExtractArchive(string directory)
        {
            SevenZipTool.Run(null, "x", "-y", "-o" + Path.GetFullPath(directory), _archive);
        }

        public void ExtractFiles(string directory, params string[] fileNames)
        {
            var args = new List<string> { "x", "-y", "-o" + Path.GetFullPath(directory), _archive };
            args.AddRange(fileNames);
            SevenZipTool.Run(null, args.ToArray());
        }

        public void Dispose()
        {
            if (_temporary && File.Exists(_archive))
                File.Delete(_archive);
        }
    }
}
