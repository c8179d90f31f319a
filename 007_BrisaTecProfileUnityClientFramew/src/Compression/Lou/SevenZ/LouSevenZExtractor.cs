/*
 * Unpacks archives in two ways: in process, with SevenZipExtractor reading a stream, or by
 * launching a bundled 7z.exe through an ICommandLineManager.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Compression.Lou.SevenZ
{
    using System.Diagnostics;
    using System.IO;

    using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

    using SevenZip;

    internal class LouSevenZExtractor
    {
        #region Public Methods

        public void Extract(Stream archiveStream, string restorePath)
        {
            using (var sevenZipExtractor = new SevenZipExtractor(archiveStream))
            {
                sevenZipExtractor.ExtractArchive(restorePath);
            }
        }

        public int ExtractVia7Zexe(ICommandLineManager commandLineManager, string destination, string archive,ProcessPriorityClass priority)
        {
            // A pointer size of 8 bytes means a 64-bit process, so the x64 executable is chosen;
            // otherwise the x86 one is used.
            string file = (System.IntPtr.Size == 8) ? @"7z\x64\7z.exe" : @"7z\x86\7z.exe";
            // The arguments are x, -bd, -y and -o with the quoted destination, followed by the
            // quoted archive. Quotes are stripped from both values first so they cannot close the
            // added quotes early; e.g. C:\out yields -o"C:\out".
            string args = @"x -bd -y -o" + "\"" + StripQuotes(destination) + "\"" + " " + "\"" + StripQuotes(archive) + "\"";
            return commandLineManager.Run(file, args, priority);	
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Null becomes an empty string instead of throwing.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value == null ? "" : value.Replace("\"", "");
        }

        #endregion
    }
}
