using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Winsat
{
    /// <summary>
    /// Runs %SystemRoot%\System32\winsat.exe through the command line manager.
    /// </summary>
    public class WinDirSatRunner : IWinsatRunner
    {
        private readonly ICommandLineManager _commandLineManager;

        public WinDirSatRunner(ICommandLineManager commandLineManager)
        {
            _commandLineManager = commandLineManager;
        }

        /// <summary>
        /// The path is built from the system folder on every call, so no PATH search is involved.
        /// For a 32-bit process on 64-bit Windows, file system redirection applies to this folder.
        /// </summary>
        private static string WinsatExe => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "winsat.exe");

        public int WinsatDiskDrive(string driveLetterWithoutColon, out string standardOutput, out string standardError)
        {
            // This runs, for example, "winsat.exe disk -drive C"; the letter is appended unquoted.
            return _commandLineManager.Run(WinsatExe, "disk -drive " + driveLetterWithoutColon, out standardOutput, out standardError);
        }

        public int WinsatCpuCompression(out string standardOutput, out string standardError)
        {
            return _commandLineManager.Run(WinsatExe, "cpu -compression", out standardOutput, out standardError);
        }

        public int WinsatCpuEncryption(out string standardOutput, out string standardError)
        {
            return _commandLineManager.Run(WinsatExe, "cpu -encryption", out standardOutput, out standardError);
        }
    }
}
