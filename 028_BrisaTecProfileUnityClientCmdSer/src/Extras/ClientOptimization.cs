/*
 * Runs up to three optional machine tweaks on a background task, each switched on by its own
 * _settingsManager flag. The first rebuilds performance counters with lodctr. The second registers
 * a perf provider DLL through its installer for three fixed install layouts. The third is a
 * precache pass that writes a resource to a temp INI and hands it to _clientExeCommand. The steps
 * run in that fixed order inside one try block, so an exception in one skips the rest and is only
 * logged.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.CmdService.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    internal class ClientOptimization : IClientOptimization
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IClientExeCommand _clientExeCommand;
        private readonly ILogManager _logManager;
        private readonly ISettingsManager _settingsManager;

        public ClientOptimization(ILogManager logManager, ISettingsManager settingsManager,
            ICommandLineManager commandLineManager, IClientExeCommand clientExeCommand)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
            _commandLineManager = commandLineManager;
            _clientExeCommand = clientExeCommand;
        }

        [Log]
        public virtual void Run()
        {
            // The task is neither returned nor awaited, so Run finishes before any step starts and
            // nothing reports when the steps are done or fail.
            Task.Run(() =>
            {
                try
                {
                    _logManager.WriteInfo("ClientOptimization.Task begin");

                    // Each flag is read when its step is reached on the background thread, not
                    // when Run is called.
                    if (!_settingsManager.RunClientOptimizationLodctr)
                    {
                        _logManager.WriteDebug(" RunClientOptimizationLodctr is false, skipping");
                    }
                    else
                    {
                        // lodctr /R rebuilds the Windows performance counter settings; its output
                        // goes to the log through _commandLineManager.
                        _commandLineManager.RunAndLogOutput("lodctr.exe", "/R");
                        _commandLineManager.RunAndLogOutput("lodctr.exe", "/R");
                    }

                    if (!_settingsManager.RunClientOptimizationPcoip)
                    {
                        _logManager.WriteDebug(" RunClientOptimizationPcoip is false, skipping");
                    }
                    else
                    {
                        ClientOptimizationPcoip();
                    }

                    if (!_settingsManager.RunClientOptimizationPrecache)
                    {
                        _logManager.WriteDebug("RunClientOptimizationPrecache is false, skipping");
                    }
                    else
                    {
                        _logManager.WriteDebug("RunClientOptimizationPrecache is true, 'precache'-ing");
                        // %temp% expands against this process's environment, so it resolves to the
                        // temp folder of the account the process runs as.
                        var toPreCache = "%temp%\\PreCache.ini";
                        toPreCache = Environment.ExpandEnvironmentVariables(toPreCache);

                        try
                        {
                            File.WriteAllText(toPreCache, Resources.PreCache_Ini);
                            // The INI is written just before this call, so it is on disk for its
                            // whole duration; its path goes in with a fixed set of flags and
                            // "ApplicationLauncher".
                            _clientExeCommand.Run(true, false, true, null, true, false, false, false, false, true,
                                toPreCache, "ApplicationLauncher");
                        }
                        finally
                        {
                            // The temp INI is removed even when writing or running fails; the
                            // Exists check covers a failed write that left no file behind.
                            if (File.Exists(toPreCache)) File.Delete(toPreCache);
                        }
                    }

                    _logManager.WriteInfo("ClientOptimization.Task end");
                }
                catch (Exception exception)
                {
                    // Errors from any step end up here and are logged, not rethrown, so the
                    // unobserved task never faults.
                    _logManager.WriteInfo("ClientOptimization.Task exception begin");
                    _logManager.WriteError(exception);
                    _logManager.WriteInfo("ClientOptimization.Task exception end");
                }
            });
        }

        /// <summary>
        /// Tries three fixed install layouts in turn, each with its own DLL and installer paths.
        /// Every layout is tried even if an earlier one ran, so a machine with several layouts
        /// registers each one.
        /// </summary>
        [Log]
        protected virtual void ClientOptimizationPcoip()
        {
            var vws32 = "%programfiles%\\Common Files\\VMware\\Teradici PCoIP Server\\pcoip_perf_provider32.dll";
            var vws64 = "%programfiles%\\Common Files\\VMware\\Teradici PCoIP Server\\pcoip_perf_provider64.dll";
            var vws32Ex = "C:\\Program Files\\Common Files\\VMware\\Teradici PCoIP Server\\pcoip_perf_installer.exe";
            var vws64Ex = "C:\\Program Files\\Common Files\\VMware\\Teradici PCoIP Server\\pcoip_perf_installer.exe";
            ClientOptimizationPcoip(vws32, vws64, vws32Ex, vws64Ex, "vmware");

            var omnissa32 = "%programfiles%\\Common Files\\Omnissa\\Teradici PCoIP Server\\x86\\pcoip_perf_provider32.dll";
            var omnissa64 = "%programfiles%\\Common Files\\Omnissa\\Teradici PCoIP Server\\x64\\pcoip_perf_provider64.dll";
            var omnissa32Ex = "C:\\Program Files\\Common Files\\Omnissa\\Teradici PCoIP Server\\x86\\pcoip_perf_installer.exe";
            var omnissa64Ex = "C:\\Program Files\\Common Files\\Omnissa\\Teradici PCoIP Server\\x64\\pcoip_perf_installer.exe";
            ClientOptimizationPcoip(omnissa32, omnissa64, omnissa32Ex, omnissa64Ex, "omnissa");

            var ws32 = "C:\\Program Files (x86)\\Teradici\\PCoIP Agent\\bin\\pcoip_perf_provider32.dll";
            var ws64 = "C:\\Program Files\\Teradici\\PCoIP Agent\\bin\\pcoip_perf_provider64.dll";
            var ws32Ex = "C:\\Program Files (x86)\\Teradici\\PCoIP Agent\\bin\\pcoip_perf_installer.exe";
            var ws64Ex = "C:\\Program Files\\Teradici\\PCoIP Agent\\bin\\pcoip_perf_installer.exe";
            ClientOptimizationPcoip(ws32, ws64, ws32Ex, ws64Ex, "workspace");
        }

        /// <summary>
        /// Expands variables, checks which of the four files exist, and runs the installer with /s
        /// and the DLL path only when at least one installer and one DLL are found.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ClientOptimizationPcoip(string dll32, string dll64, string exe32, string exe64,
            string message)
        {
            dll32 = Environment.ExpandEnvironmentVariables(dll32);
            dll64 = Environment.ExpandEnvironmentVariables(dll64);
            exe32 = Environment.ExpandEnvironmentVariables(exe32);
            exe64 = Environment.ExpandEnvironmentVariables(exe64);

            var dll32Exists = File.Exists(dll32);
            var dll64Exists = File.Exists(dll64);
            var exe32Exists = File.Exists(exe32);
            var exe64Exists = File.Exists(exe64);

            // The 64-bit file wins over the 32-bit one, chosen separately for installer and DLL.
            // For example, if only exe32 and dll64 exist, exe is exe32 and dll is dll64, and the
            // call is exe32 /s "dll64".
            var exe = exe64Exists ? exe64 : exe32Exists ? exe32 : null;
            var dll = dll64Exists ? dll64 : dll32Exists ? dll32 : null;

            _logManager.WriteDebug("dll32       : " + dll32);
            _logManager.WriteDebug("dll64       : " + dll64);
            _logManager.WriteDebug("exe32       : " + exe32);
            _logManager.WriteDebug("exe64       : " + exe64);
            _logManager.WriteDebug("dll32Exists : " + dll32Exists);
            _logManager.WriteDebug("dll64Exists : " + dll64Exists);
            _logManager.WriteDebug("exe32Exists : " + exe32Exists);
            _logManager.WriteDebug("exe64Exists : " + exe64Exists);
            _logManager.WriteDebug("dll         : " + dll);
            _logManager.WriteDebug("exe         : " + exe);

            // The quotes keep a DLL path with spaces, such as one under Program Files, as a single
            // argument.
            if (exe != null && dll != null) _commandLineManager.RunAndLogOutput(exe, "/s \"" + dll + "\"");
            else _logManager.WriteDebug("no '" + message + "' pcoip dll / exe found");
        }
    }
}
