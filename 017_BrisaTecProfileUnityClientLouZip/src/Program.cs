/*
 * Command-line tool that zips, unzips and lists .lou and .7z archives, and exports, lists or
 * converts .lbr registry files, either bare or wrapped in .lou or .7z. Main builds or reuses the
 * Ninject kernel, resolves three managers into static fields, then dispatches on the lowercased
 * first argument. Every other method reads those fields, so they work only after Main has assigned
 * them. Wrapped .lbr files pass through the directory named by the temp environment variable: the
 * .lbr is written or extracted there under the archive name minus its last extension, used, then
 * deleted in a finally block. Main prints exceptions and turns them into exit code 1.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.LouZip.IoC;
using Ninject;
using ILouCompressionManager = BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.ILouCompressionManager;
using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.LouZip.Properties;

namespace BrisaTec.ProfileUnity.Client.LouZip
{
    class Program
    {
        private const string FlagZip = "/zip";
        private const string FlagUnzip = "/unzip";
        private const string FlagList = "/list";
        private const string FlagAbbr = "/abbr";
        private const string FlagExport = "/export";
        private const string FlagConvert = "/convert";
        private const string FlagHelp1 = "/h";
        private const string FlagHelp2 = "/help";
        private const string FlagHelp3 = "/?";
        private const string FlagHelp4 = "-h";
        private const string FlagHelp5 = "-help";
        private const string FlagHelp6 = "-?";
        /// <summary>
        /// Both sizes are 1024 * 1024 = 1,048,576 bytes. They are passed to every Lou compress and
        /// extract call.
        /// </summary>
        private const int CopyBufferSize = 1024 * 1024;
        private const int CompressorBlockSize = 1024 * 1024;
        /// <summary>
        /// Main builds a kernel only when this is still null, so a kernel assigned here before Main
        /// runs is used as it is.
        /// </summary>
        internal static IKernel Kernel;
        /// <summary>
        /// The three manager fields are set only in Main. Any internal method called without Main
        /// running first meets a null field.
        /// </summary>
        private static ILouCompressionManager _louCompressionManager;
        private static ICompressionManager _compressionManager;
        private static IRegistryFileManager _registryFileManager;

        internal static int Main(string[] args)
        {
            try
            {
                if (Kernel == null)
                {
                    Kernel = IoCStartup.Startup();
                }

                // All three managers are resolved before the arguments are checked, so even a help
                // request needs every binding to resolve.
                _louCompressionManager = Kernel.Get<ILouCompressionManager>();
                _compressionManager = Kernel.Get<ICompressionManager>();
                _registryFileManager = Kernel.Get<IRegistryFileManager>();

                // The flags are compared lowercased, so "/ZIP" and "/Help" match. No arguments, or
                // any of the six help spellings, print usage and return 0.
                if (args == null || args.Length == 0 || args[0].ToLowerInvariant() == FlagHelp1 || args[0].ToLowerInvariant() == FlagHelp2 || args[0].ToLowerInvariant() == FlagHelp3 || args[0].ToLowerInvariant() == FlagHelp4 || args[0].ToLowerInvariant() == FlagHelp5 || args[0].ToLowerInvariant() == FlagHelp6)
                {
                    Help();
                }
                else if (args[0].ToLowerInvariant() == FlagZip && args.Length == 3)
                {
                    // The argument order is /zip archive directory, so the directory (args[2])
                    // comes first as Zip's input and the archive (args[1]) as its output.
                    Zip(args[2], args[1]);
                }
                else if (args[0].ToLowerInvariant() == FlagUnzip && args.Length == 3)
                {
                    Unzip(args[1], args[2]);
                }
                else if (args[0].ToLowerInvariant() == FlagList && args.Length == 2)
                {
                    List(args[1], false);
                }
                else if (args[0].ToLowerInvariant() == FlagList && args[1].ToLowerInvariant() == FlagAbbr && args.Length == 3)
                {
                    List(args[2], true);
                }
                else if (args[0].ToLowerInvariant() == FlagExport && args.Length == 3)
                {
                    // Export and convert return their own codes. The other branches fall through
                    // to return 0.
                    return Export(args[1], args[2]);
                }
                else if (args[0].ToLowerInvariant() == FlagConvert && args.Length == 3)
                {
                    return ConvertToReg(args[1], args[2]);
                }
                else
                {
                    throw new ArgumentException("invalid argument(s)");
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Only the exception type name and message are printed, with no stack trace, and
                // the exit code is 1.
                Console.WriteLine(ex.GetType().Name);
                Console.WriteLine(ex.Message);
                return 1;
            }
        }

        private static void Help()
        {
            Console.WriteLine("Zips/Unzips (or lists contents of) .lou files");
            Console.WriteLine("Creates/lists content of .lbr files");
            Console.WriteLine("Creates/lists content of .lbr.lou files");
            Console.WriteLine("");
            Console.WriteLine("LOUZIP.exe [/zip] [.lou file or .7z file] [directory]");
            Console.WriteLine("LOUZIP.exe [/unzip] [.lou file or .7z file] [directory]");
            Console.WriteLine("LOUZIP.exe [/list] [/abbr (optional)] [.lou file or .lbr file or .lbr.lou or .lbr.7z file]");
            Console.WriteLine("LOUZIP.exe [/export] [.lbr file or .lbr.lou or .lbr.7z] [regpath]");
            Console.WriteLine("LOUZIP.exe [/convert] [.lbr file or .lbr.lou or .lbr.7z] [.reg file]");
            Console.WriteLine("");
            Console.WriteLine("   /zip zips directory to .lou or .7z file");
            Console.WriteLine("   /unzip unzips .lou or .7z file to directory");
            Console.WriteLine("   /list lists the .lou or .lbr or .lbr.lou or .lbr.7z file contents, use /abbr to limits binarys to 10 bytes ");
            Console.WriteLine("   /export creates .lbr or .lbr.lou or .lbr.7z file given input reg key path");
            Console.WriteLine("   /convert creates .reg given input .lbr or .lbr.lou or .lbr.7z file");
            Console.WriteLine("   /help displays this text");
        }

        /// <summary>
        /// A destination ending in ".7z" gets a 7-Zip archive. Any other name, ".lou" or not, gets
        /// the Lou format. EndsWith is case-sensitive, so "out.7Z" is written as Lou.
        /// </summary>
        private static void Zip(string inputDirectory, string outputFile)
        {
            if (!Directory.Exists(inputDirectory))
            {
                throw new FileNotFoundException("input directory does not exist");
            }

            if (outputFile.EndsWith(".7z"))
            {
                _compressionManager.CompressDirectory(inputDirectory, outputFile, OutArchiveFormat.SevenZip, Framework.Compression.CompressionLevel.Normal, true);
            }
            else
            {
                _louCompressionManager.Compress(inputDirectory, outputFile, CompressorBlockSize, CopyBufferSize, Framework.Compression.Lou.ArchiveFormat.Lou, Framework.Compression.Lou.CompressionLevel.Normal);
            }
        }

        private static void Unzip(string inputFile, string outputDirectory)
        {
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException("input file does not exist");
            }

            // The output directory must already exist. A missing one is reported as
            // FileNotFoundException, not DirectoryNotFoundException.
            if (!Directory.Exists(outputDirectory))
            {
                throw new FileNotFoundException("output directory does not exist");
            }

            // As in Zip, only a lowercase ".7z" suffix selects the 7-Zip path, and everything else
            // is treated as Lou.
            if (inputFile.EndsWith(".7z"))
            {
                _compressionManager.DecompressAllFiles(inputFile, outputDirectory);
            }
            else
            {
                _louCompressionManager.Extract(inputFile, outputDirectory, CopyBufferSize, System.Diagnostics.ProcessPriorityClass.Normal);
            }
        }

        /// <summary>
        /// The suffix checks run in order. ".lbr.lou" must be tested before ".lou", or "a.lbr.lou"
        /// would be listed as a plain Lou archive. ".lbr" is safe first because "a.lbr.lou" does
        /// not end with it.
        /// </summary>
        private static void List(string inputFile, bool abbreviate)
        {
            if (inputFile.EndsWith(".lbr"))
            {
                ListLbr(inputFile, abbreviate);
            }
            else if (inputFile.EndsWith(".lbr.lou"))
            {
                ListLbrLou(inputFile, abbreviate);
            }
            else if (inputFile.EndsWith(".lbr.7z"))
            {
                ListLbr7Z(inputFile, abbreviate);
            }
            else if (inputFile.EndsWith(".lou"))
            {
                ListLou(inputFile);
            }
            else
            {
                throw new ArgumentException("invalid argument(s) inputFile = " + inputFile);
            }
        }

        /// <summary>
        /// Here inputFile is the file to create. Its suffix picks a bare, Lou-wrapped or 7z-wrapped
        /// .lbr, and any other suffix throws.
        /// </summary>
        private static int Export(string inputFile, string regpath)
        {
            if (inputFile.EndsWith(".lbr"))
            {
                return ExportLbr(inputFile, regpath);
            }
            if (inputFile.EndsWith(".lbr.lou"))
            {
                return ExportLbrLou(inputFile, regpath);
            }
            if (inputFile.EndsWith(".lbr.7z"))
            {
                return ExportLbr7Z(inputFile, regpath);
            }
            throw new ArgumentException("invalid argument(s) inputFile = " + inputFile);
        }

        /// <summary>
        /// inputFile is read and outputFile is the .reg to write. The suffixes are tested in the
        /// same order as in Export.
        /// </summary>
        private static int ConvertToReg(string inputFile, string outputFile)
        {
            if (inputFile.EndsWith(".lbr"))
            {
                return ConvertLbrToReg(inputFile, outputFile);
            }
            if (inputFile.EndsWith(".lbr.lou"))
            {
                return ConvertLbrLouToReg(inputFile, outputFile);
            }
            if (inputFile.EndsWith(".lbr.7z"))
            {
                return ConvertLbr7ZToReg(inputFile, outputFile);
            }
            throw new ArgumentException("invalid argument(s) inputFile = " + inputFile);
        }

        private static int ExportLbr(string inputFile, string regpath)
        {
            string errors;
            // Only the one registry path is exported, with the other five arrays empty. The errors
            // text is discarded, and the exit code is 0 only when Export returns true.
            return _registryFileManager.Export(new[] { regpath }, new string[0], new string[0], new string[0], new string[0], new string[0], inputFile, Format.Lbr, out errors) ? 0 : 1;
        }

        private static int ExportLbrLou(string inputFile, string regpath)
        {
            // If temp is unset, tempPath is "" and Path.Combine returns just the file name, so the
            // intermediate .lbr lands in the current directory.
            var tempPath = Environment.GetEnvironmentVariable("temp") ?? "";
            var outputFileName = Path.GetFileName(inputFile) ?? "";
            // Drops the last four characters, ".lou": "user.lbr.lou" becomes "user.lbr". A name
            // shorter than four characters makes Substring throw.
            outputFileName = outputFileName.Substring(0, outputFileName.Length - 4);
            var outputFile = Path.Combine(tempPath, outputFileName);

            try
            {
                string errors;
                var exportResult = _registryFileManager.Export(new[] { regpath }, new string[0], new string[0], new string[0], new string[0], new string[0], outputFile, Format.Lbr, out errors);
                // The intermediate .lbr is compressed, relative to tempPath, into inputFile, which
                // is the archive being created. This runs even when the export reported failure.
                _louCompressionManager.Compress(tempPath, new List<string> { outputFile }, inputFile, CompressorBlockSize, CopyBufferSize, Framework.Compression.Lou.ArchiveFormat.Lou, Framework.Compression.Lou.CompressionLevel.Normal);
                return exportResult ? 0 : 1;
            }
            finally
            {
                // The intermediate .lbr is deleted whether export or compression succeeded or
                // threw. Exceptions still propagate to Main.
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
            }
        }

        private static int ExportLbr7Z(string inputFile, string regpath)
        {
            var tempPath = Environment.GetEnvironmentVariable("temp") ?? "";
            var outputFileName = Path.GetFileName(inputFile) ?? "";
            // Drops the three characters ".7z": "user.lbr.7z" becomes "user.lbr" inside the temp
            // directory.
            outputFileName = outputFileName.Substring(0, outputFileName.Length - 3);
            var outputFile = Path.Combine(tempPath, outputFileName);

            try
            {
                string errors;
                var exportResult = _registryFileManager.Export(new[] { regpath }, new string[0], new string[0], new string[0], new string[0], new string[0], outputFile, Format.Lbr, out errors);
                // The single temp .lbr is packed into inputFile as a 7z archive, whatever
                // exportResult is.
                _compressionManager.CompressFiles(inputFile, new[] { outputFile });
                return exportResult ? 0 : 1;
            }
            finally
            {
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
            }
        }

        internal static void ListLbr(string inputFile, bool abbreviate)
        {
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException("input file does not exist");
            }
            // Wraps raw standard output in an auto-flushing writer and makes it Console.Out. The
            // same writer is passed to List, so its output and any Console writes share one stream
            // and flush as written.
            var standardOut = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            Console.SetOut(standardOut);
            _registryFileManager.List(inputFile, abbreviate, standardOut);
        }

        private static void ListLbrLou(string inputFile, bool abbreviate)
        {
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException("input file does not exist");
            }
            var tempPath = Environment.GetEnvironmentVariable("temp") ?? "";
            var outputFileName = Path.GetFileName(inputFile) ?? "";
            outputFileName = outputFileName.Substring(0, outputFileName.Length - 4);
            var outputFile = Path.Combine(tempPath, outputFileName);
            try
            {
                // Extracts the whole archive into the temp directory. The listing then reads the
                // entry whose name is the archive name minus ".lou", so it relies on the .lbr
                // inside having that name.
                _louCompressionManager.Extract(inputFile, tempPath, CopyBufferSize, System.Diagnostics.ProcessPriorityClass.Normal);
                var standardOut = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
                Console.SetOut(standardOut);
                _registryFileManager.List(outputFile, abbreviate, standardOut);
            }
            finally
            {
                // Only the derived .lbr path is deleted, even if List or Extract threw.
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
            }
        }

        private static void ListLbr7Z(string inputFile, bool abbreviate)
        {
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException("input file does not exist");
            }
            var tempPath = Environment.GetEnvironmentVariable("temp") ?? "";
            var outputFileName = Path.GetFileName(inputFile) ?? "";
            outputFileName = outputFileName.Substring(0, outputFileName.Length - 3);
            var outputFile = Path.Combine(tempPath, outputFileName);
            try
            {
                // Extracts every entry into the temp directory, then reads the one named after the
                // archive minus ".7z".
                _compressionManager.DecompressAllFiles(inputFile, tempPath);
                var standardOut = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
                Console.SetOut(standardOut);
                _registryFileManager.List(outputFile, abbreviate, standardOut);
            }
            finally
            {
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
            }
        }

        internal static void ListLou(string inputFile)
        {
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException("input file does not exist");
            }
            // The Lou manager builds the listing as one string, printed without a trailing
            // newline.
            Console.Write(_louCompressionManager.List(inputFile));
        }

        internal static int ConvertLbrToReg(string inputFile, string outputFile)
        {
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException("input file does not exist");
            }
            // The one-argument List returns the keys instead of printing them, and WriteReg writes
            // them to outputFile.
            var keys = _registryFileManager.List(inputFile);
            _registryFileManager.WriteReg(outputFile, keys);
            // Always 0. Any failure arrives at Main as an exception and becomes 1.
            return 0;
        }

        internal static int ConvertLbrLouToReg(string inputFile, string outputFile)
        {
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException("input file does not exist");
            }
            var tempPath = Environment.GetEnvironmentVariable("temp") ?? "";
            var outputFileName = Path.GetFileName(inputFile) ?? "";
            outputFileName = outputFileName.Substring(0, outputFileName.Length - 4);
            var lbrFile = Path.Combine(tempPath, outputFileName);
            try
            {
                // Extraction, reading and writing all sit inside the try, so the temp .lbr is
                // removed even when converting fails partway.
                _louCompressionManager.Extract(inputFile, tempPath, CopyBufferSize, System.Diagnostics.ProcessPriorityClass.Normal);
                var keys = _registryFileManager.List(lbrFile);
                _registryFileManager.WriteReg(outputFile, keys);
            }
            finally
            {
                if (File.Exists(lbrFile))
                {
                    File.Delete(lbrFile);
                }
            }
            return 0;
        }

        internal static int ConvertLbr7ZToReg(string inputFile, string outputFile)
        {
            if (!File.Exists(inputFile))
            {
                throw new FileNotFoundException("input file does not exist");
            }
            var tempPath = Environment.GetEnvironmentVariable("temp") ?? "";
            var outputFileName = Path.GetFileName(inputFile) ?? "";
            // Strips ".7z": "user.lbr.7z" becomes "user.lbr".
            outputFileName = outputFileName.Substring(0, outputFileName.Length - 3);
            var lbrFile = Path.Combine(tempPath, outputFileName);
            try
            {
                _compressionManager.DecompressAllFiles(inputFile, tempPath);
                var keys = _registryFileManager.List(lbrFile);
                _registryFileManager.WriteReg(outputFile, keys);
            }
            finally
            {
                if (File.Exists(lbrFile))
                {
                    File.Delete(lbrFile);
                }
            }
            // The result is 0 whenever no exception escaped. Errors reach Main and become 1.
            return 0;
        }
    }
}
