/*
 * Static file helpers for the build: folder and file copies that create missing destination
 * folders and overwrite existing files, zip packing and unpacking, and MD5 checksums. The copy,
 * Zip and Md5 helpers derive relative paths by replacing or trimming the source root text. Callers
 * should therefore pass roots exactly as they appear at the start of the enumerated paths. Every
 * Unzip variant routes entry names through GetEntryOutputPath, which throws for any entry that
 * resolves outside the target folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace build_common
{
    public static class Misc
    {

        /// <summary>
        /// Changes the process-wide current directory, which affects every later relative path,
        /// including commands started without a WorkingDirectory.
        /// </summary>
        public static void SetWorkingDir(string workingDir)
        {
            Console.WriteLine(" was dir : " + Directory.GetCurrentDirectory());
            Directory.SetCurrentDirectory(workingDir);
            Console.WriteLine(" now dir : " + Directory.GetCurrentDirectory());
        }
        /// <summary>
        /// Creates folders in a first pass, then copies files in a second. Empty folders are
        /// reproduced only when skipEmptyDirs is false, and a folder holding files is never
        /// skipped.
        /// </summary>
        public static void CopyFolder(string source, string destination ,bool skipEmptyDirs = true)
        {
            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            foreach (string sourcePath in Directory.GetDirectories(source, "*",
                SearchOption.AllDirectories))
            {
                if (skipEmptyDirs)
                {
                    // A folder counts as empty only when no file exists anywhere beneath it, so a
                    // chain of nested empty folders is dropped as a whole.
                    if (Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories).Length == 0)
                    {
                        // skip empty dirs
                        continue;
                    }
                }
                // Maps each path by text substitution: with source C:\a and destination D:\b, the
                // folder C:\a\x\y becomes D:\b\x\y.
                string destinationPath = sourcePath.Replace(source, destination);
                Directory.CreateDirectory(destinationPath);
            }

            foreach (string sourcePath in Directory.GetFiles(source, "*",
                SearchOption.AllDirectories))
            {
                var destinationPath = sourcePath.Replace(source, destination);
                File.Copy(sourcePath, destinationPath, true);
            }
        }
        /// <summary>
        /// Copies into destinationFolder under the same file name, without keeping any of the
        /// source's folder structure.
        /// </summary>
        public static void CopyFile(string sourceFile, string destinationFolder)
        {
            var destinationPath = Path.Combine(destinationFolder, Path.GetFileName(sourceFile) ?? "");

            var destinationDir = Path.GetDirectoryName(destinationPath) ?? "";

            if (!Directory.Exists(destinationDir))
                Directory.CreateDirectory(destinationDir);

            File.Copy(sourceFile, destinationPath, true);
        }
        public static void CopyFile(string sourceRoot, string sourceFile, string destinationFolder)
        {
            // Keeps the part of sourceFile after the first case-insensitive occurrence of
            // sourceRoot. With root C:\src, the file C:\src\lib\a.dll lands at
            // destination\lib\a.dll. Files not under the root are skipped without error.
            var rootIndex = sourceFile.IndexOf(sourceRoot, 0, StringComparison.OrdinalIgnoreCase);
            if (rootIndex == -1) return;
            rootIndex += sourceRoot.Length;

            var fileShort = sourceFile.Substring(rootIndex);

            // Leading separators are trimmed, because Path.Combine would otherwise treat the
            // remainder as rooted and drop destinationFolder.
            var destinationPath = Path.Combine(destinationFolder, fileShort.TrimStart('\\', '/'));

            var destinationDir = Path.GetDirectoryName(destinationPath) ?? "";

            if (!Directory.Exists(destinationDir))
                Directory.CreateDirectory(destinationDir);

            File.Copy(sourceFile, destinationPath, true);
        }
        /// <summary>
        /// Unlike CopyFile, the destination here names the target file itself, not a folder.
        /// </summary>
        public static void FileCopy(string sourceFile, string destinationFile)
        {
            var destinationDir = Path.GetDirectoryName(destinationFile) ?? "";

            if (!Directory.Exists(destinationDir))
                Directory.CreateDirectory(destinationDir);

            File.Copy(sourceFile, destinationFile, true);
        }

        /// <summary>
        /// Each entry is relative to source. A trailing backslash marks a folder, copied
        /// recursively with empty folders skipped. Any other entry is a single file placed directly
        /// in destination, so lib\a.dll lands at destination\a.dll.
        /// </summary>
        public static void CopyFiles(string source, string destination, List<string> files)
        {
            foreach (var file in files)
            {
                if (file.EndsWith("\\"))
                {
                    var folder = file.TrimEnd('\\');
                    CopyFolder(Path.Combine(source, folder), Path.Combine(destination, folder), true);
                    continue;
                }

                CopyFile(Path.Combine(source, file), destination);
            }
        }


        public static List<string> Convert(StringCollection stringCollection)
        {
            var ret = new List<string>();
            foreach (string cl in stringCollection) ret.Add(cl);
            return ret;
        }


        public static void Zip(string inputDir, string outputFile)
        {
            var dir = Path.GetDirectoryName(outputFile) ?? "";
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // FileMode.Create replaces any existing archive at outputFile.
            using (Stream zipStream = new FileStream(Path.GetFullPath(outputFile), FileMode.Create, FileAccess.Write))
            using (var zipFile = new ZipArchive(zipStream, ZipArchiveMode.Create))
            {
                foreach (string originEntry in Directory.GetFiles(inputDir, "*", SearchOption.AllDirectories))
                {
                    // Skips the archive itself when it is written inside inputDir; the comparison
                    // is exact text, so outputFile has to match the form the enumeration produces.
                    if (originEntry == outputFile) continue;
                    // Entry names are file paths with inputDir removed and leading backslashes
                    // trimmed: with inputDir C:\out, the file C:\out\bin\a.dll becomes entry
                    // bin\a.dll.
                    var localEntry = originEntry.Replace(inputDir, string.Empty).TrimStart('\\');
                    using (Stream inputBuffer = new FileStream(originEntry, FileMode.Open, FileAccess.Read))
                    using (Stream outputBuffer = zipFile.CreateEntry(localEntry).Open()) inputBuffer.CopyTo(outputBuffer);
                }
            }
        }

        public static void Unzip(string zip, string outputDir)
        {
            using (Stream zipStream = new FileStream(Path.GetFullPath(zip), FileMode.Open, FileAccess.Read))
            using (var zipFile = new ZipArchive(zipStream, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry originEntry in zipFile.Entries)
                    if (!originEntry.FullName.EndsWith("/"))
                    {
                        var outputPath = GetEntryOutputPath(outputDir, originEntry.FullName);
                        var outputDir2 = Path.GetDirectoryName(outputPath) ?? "";
                        if (!Directory.Exists(outputDir2))
                            Directory.CreateDirectory(outputDir2);
                        using (Stream inputBuffer = originEntry.Open())
                        using (Stream outputBuffer = new FileStream(outputPath, FileMode.Create)) inputBuffer.CopyTo(outputBuffer);
                    }
            }
        }
        public static void Unzip(Stream zipStream, string outputDir)
        {
            // Uses the ZipArchive constructor without leaveOpen, so disposing the archive also
            // closes the caller's stream.
            using (var zipFile = new ZipArchive(zipStream, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry originEntry in zipFile.Entries)
                    if (!originEntry.FullName.EndsWith("/"))
                    {
                        var outputPath = GetEntryOutputPath(outputDir, originEntry.FullName);
                        var outputDir2 = Path.GetDirectoryName(outputPath) ?? "";
                        if (!Directory.Exists(outputDir2))
                            Directory.CreateDirectory(outputDir2);
                        using (Stream inputBuffer = originEntry.Open())
                        using (Stream outputBuffer = new FileStream(outputPath, FileMode.Create)) inputBuffer.CopyTo(outputBuffer);
                    }
            }
        }
        public static void Unzip(string zip, string file, string outputDir)
        {
            using (Stream zipStream = new FileStream(Path.GetFullPath(zip), FileMode.Open, FileAccess.Read))
            using (var zipFile = new ZipArchive(zipStream, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry originEntry in zipFile.Entries)
                    if (originEntry.FullName.Equals(file))
                    {
                        var outputPath = GetEntryOutputPath(outputDir, originEntry.FullName);
                        var outputDir2 = Path.GetDirectoryName(outputPath) ?? "";
                        if (!Directory.Exists(outputDir2))
                            Directory.CreateDirectory(outputDir2);

                        using (Stream inputBuffer = originEntry.Open())
                        using (Stream outputBuffer = new FileStream(outputPath, FileMode.Create)) inputBuffer.CopyTo(outputBuffer);
                    }
            }
        }
        /// <summary>
        /// Resolves the combined path and requires it to lie under outputDir, comparing without
        /// case. The base path gets a trailing separator so that C:\out does not match C:\output\x.
        /// An empty outputDir means the current directory.
        /// </summary>
        private static string GetEntryOutputPath(string outputDir, string entryName)
        {
            var outputPath = Path.GetFullPath(Path.Combine(outputDir, entryName.TrimStart('\\')));
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(outputDir) ? "." : outputDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            if (!outputPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Zip entry '" + entryName + "' is outside the output directory.");
            return outputPath;
        }
        /// <summary>
        /// Writes one line per file in the form hash, space, relative path, and echoes each line to
        /// the console. The relative path is derived by removing the inputDir text, as in Zip.
        /// </summary>
        public static void Md5(string inputDir, string outputFile)
        {
            // Create and open a new text file.
            using (var fs = new FileStream(outputFile, FileMode.Create))
            using (var writer = new StreamWriter(fs))
            {
                foreach (string originEntry in Directory.GetFiles(inputDir, "*", SearchOption.AllDirectories))
                {
                    // Skips the checksum file itself when it lies inside inputDir; like Zip, this
                    // needs an exact text match with the enumerated path.
                    if (originEntry == outputFile)
                        continue;

                    var md5 = Md5(originEntry);
                    var filename= originEntry.Replace(inputDir, "").TrimStart('\\');
                    Console.WriteLine(md5 + " " + filename);
                    writer.WriteLine(md5 + " " + filename);
                }

                
            }
        }
        public static string Md5(string filename)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    // Removes BitConverter's dashes and lowercases the result, so bytes 0A-1B
                    // become 0a1b, giving 32 hex characters for the 16-byte hash.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }
}
