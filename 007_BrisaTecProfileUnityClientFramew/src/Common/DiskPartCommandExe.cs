using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    /// <summary>Reads and sets Windows' SAN policy with a diskpart script ("san" / "san policy=...").</summary>
    public class DiskPartCommandExe : IDiskPartCommandExe
    {
        private const string DiskPartExe = "diskpart.exe";
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;

        public DiskPartCommandExe(ICommandLineManager commandLineManager, ILogManager logManager)
        {
            _commandLineManager = commandLineManager;
            _logManager = logManager;
        }

        /// <summary>
        /// diskpart prints the policy's name ("Online All", "Offline Shared", "Offline All");
        /// the names are matched without their spaces.
        /// </summary>
        [Log]
        public virtual SanPolicyType GetSanPolicy()
        {
            // Removing the spaces lets "Offline Shared" match the enum name OfflineShared. The
            // three names are tried in this order, and the first one found in the output wins.
            var output = RunScript("san").Replace(" ", "");
            foreach (SanPolicyType sanPolicyType in new[] { SanPolicyType.OfflineShared, SanPolicyType.OfflineAll, SanPolicyType.OnlineAll })
                if (output.IndexOf(sanPolicyType.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                    return sanPolicyType;
            // Output that names none of the three policies throws rather than guessing one.
            throw new Exception("no SAN policy in diskpart output: " + output);
        }

        [Log(Args = true)]
        public virtual void SetSanPolicy(SanPolicyType sanPolicyType)
        {
            // The enum name is passed as it is: OfflineShared gives "san policy=OfflineShared".
            RunScript("san policy=" + sanPolicyType);
        }

        private string RunScript(string script)
        {
            // diskpart reads its commands from a file (/s), so the script goes to a temp file. The
            // finally block deletes it whether diskpart succeeds or throws.
            var scriptFile = Path.GetTempFileName();
            try
            {
                File.WriteAllText(scriptFile, script + Environment.NewLine);
                var exitCode = _commandLineManager.Run(DiskPartExe, $"/s \"{scriptFile}\"", out var standardOutput, out var standardError);
                if (exitCode != 0)
                    throw new Exception($"diskpart {script} failed with exit code {exitCode}: {standardError} {standardOutput}");
                return standardOutput;
            }
            finally
            {
                File.Delete(scriptFile);
            }
        }
    }
}
