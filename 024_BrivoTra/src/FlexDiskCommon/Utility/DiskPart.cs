using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace FlexDisk.Common.Utility
{
    /// <summary>
    /// Runs a diskpart script against a virtual disk file. A non-zero exit code becomes a
    /// Win32Exception carrying that code.
    /// </summary>
    public static class DiskPart
    {
        public static void Expand(string vhdFilePath, int maximumInMebiBytes)
        {
            Run($"select vdisk file=\"{vhdFilePath}\"", $"expand vdisk maximum={maximumInMebiBytes}");
        }

        /// <summary>
        /// Grows the 1-based partition into the free space after it; the disk is attached for it.
        /// </summary>
        public static void Extend(string vhdFilePath, int partition)
        {
            Run($"select vdisk file=\"{vhdFilePath}\"", "attach vdisk", $"select partition {partition}", "extend", "detach vdisk");
        }

        private static void Run(params string[] commands)
        {
            var scriptPath = Path.GetTempFileName();
            File.WriteAllLines(scriptPath, commands);

            try
            {
                var info = new ProcessStartInfo("diskpart.exe", $"/s \"{scriptPath}\"") { UseShellExecute = false, CreateNoWindow = true };
                using (var process = Process.Start(info))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new Win32Exception(process.ExitCode);
                    }
                }
            }
            finally
            {
                File.Delete(scriptPath);
            }
        }
    }
}
