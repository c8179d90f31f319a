/*
 * Decides at logon or logoff whether to start the vhd program in flex disk mode, and with which
 * timeout. Run lists the running processes named "vhd" and reads each command line through WMI in
 * GetCommandLine. It records whether a /flexdisk instance with "/timeout 0" runs in any session,
 * or one with "/timeout 120000" runs in this process's session. Either case stops it from starting
 * a second copy. Otherwise a FlexDisk disk mode in the BrivoTra config starts vhd with timeout 0.
 * Failing that, relevant ini rules start it with 120000. If neither applies, nothing runs.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Diagnostics;

using System.Management;

using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Common.Files;

namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    internal class VhdFlexDisk : IVhdFlexDisk
    {
        #region Fields

        private readonly IAppPaths _appPaths;
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;
        private readonly IServiceManager _serviceManager;
        private readonly IVhdExeCommand _vhdExeCommand;


        #endregion Fields

        #region Constructors

        public VhdFlexDisk(IAppPaths appPaths, IComputerInfo computerInfo, ILogManager logManager, IRegistryManager registryManager, IServiceManager serviceManager, IVhdExeCommand vhdExeCommand)
        {
            _appPaths = appPaths;
            _computerInfo = computerInfo;
            _logManager = logManager;
            _registryManager = registryManager;
            _serviceManager = serviceManager;
            _vhdExeCommand = vhdExeCommand;
        }

        #endregion Constructors

        #region Methods

        [Log]
        public virtual void Run(bool iniHasReleventRules)
        {
            var currentSessionId = Process.GetCurrentProcess().SessionId;
            _logManager.WriteDebug($"currentSessionId : {currentSessionId}");

            _logManager.WriteDebug("checking for vhd flexdisk processes that are already running...");

            // Lists the processes named vhd in all sessions. The session filter is applied only to
            // the 120000 case below.
            var vhdProcesses = Process.GetProcessesByName("vhd");
            _logManager.WriteDebug($"found '{vhdProcesses.Length}' vhd processes already running");

            var isVhdExeTimeout0RunningInAnySession = false;
            var isVhdExeTimeout120000RunningInCurrentSession = false;

            foreach (var currentProcess in vhdProcesses)
            {
                // If reading the command line throws, this placeholder stays. It does not contain
                // "/flexdisk", so the process is skipped.
                var cmdLine = "???";

                try
                {
                    cmdLine = GetCommandLine(currentProcess);
                }
                catch
                {
                    _logManager.WriteWarning("unable to get process command line");
                }

                _logManager.WriteDebug($"processid: '{currentProcess.Id}' session: '{currentProcess.SessionId}' process: '{currentProcess.ProcessName}' cmdline: '{cmdLine}'");

                // A null result from GetCommandLine, when WMI returns no row or no CommandLine, is
                // also treated as not a flex disk process.
                if (string.IsNullOrWhiteSpace(cmdLine))
                {
                    _logManager.WriteDebug("   not a /flexdisk process (empty cmdline!), next");
                    continue;
                }

                // The matches are substring searches that ignore case, so the switches can appear
                // anywhere in the command line in any letter case.
                if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(cmdLine, "/flexdisk", CompareOptions.IgnoreCase) < 0)
                {
                    _logManager.WriteDebug("   not a /flexdisk process, next");
                    continue;
                }

                if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(cmdLine, "/timeout 0", CompareOptions.IgnoreCase) >= 0)
                {
                    _logManager.WriteDebug("   found a /timeout 0 process, isVhdExeTimeout0RunningInAnySession = true");
                    isVhdExeTimeout0RunningInAnySession = true;
                }

                if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(cmdLine, "/timeout 120000", CompareOptions.IgnoreCase) >= 0
                    &&
                    currentProcess.SessionId == currentSessionId)
                {
                    _logManager.WriteDebug("   found a /timeout 120000 process, isVhdExeTimeout120000RunningInCurrentSession = true");
                    isVhdExeTimeout120000RunningInCurrentSession = true;
                }
            }

            // An instance with timeout 0 in any session outranks everything else, even one in a
            // different user's session.
            if (isVhdExeTimeout0RunningInAnySession)
            {
                _logManager.WriteDebug("vhd /timeout 0 is running, done");
                return;
            }

            if (isVhdExeTimeout120000RunningInCurrentSession)
            {
                _logManager.WriteDebug("vhd /timeout 120000 is running in current session, done");
                return;
            }

            var diskMode = BrivoTraExeConfig.GetDiskMode(_appPaths.BrivoTraExeConfig);
            // Two disk mode names count as flex disk, compared ignoring case. Any other value,
            // including null, falls through to the ini rule check.
            var isValidDiskMode = "FlexDisk".Equals(diskMode, StringComparison.InvariantCultureIgnoreCase)
                || "FlexDisk_NO_CSmonitor".Equals(diskMode, StringComparison.InvariantCultureIgnoreCase);

            _logManager.WriteDebug("diskMode        : " + diskMode);
            _logManager.WriteDebug($"isValidDiskMode : {isValidDiskMode}");

            if (isValidDiskMode)
            {
                _logManager.WriteDebug("isValidDiskMode is true, running vhd with /timeout 0");
                _vhdExeCommand.FlexDisk(0);
                return;
            }

            _logManager.WriteDebug($"iniHasReleventRules : {iniHasReleventRules}");
            // Reached only when the disk mode is not a flex disk mode. When iniHasReleventRules is
            // false as well, the method ends without starting vhd.
            if (iniHasReleventRules)
            {
                _logManager.WriteDebug("iniHasReleventRules is true (has virtual disk, dia, fao, or msix rules), running vhd with /timeout 120000");
                _vhdExeCommand.FlexDisk(120000);
                return;
            }
        }

        private static string GetCommandLine(Process process)
        {
            // The query filters on the process id, so it normally returns at most one row. If more
            // than one came back, SingleOrDefault would throw, and the caller's catch would handle
            // it.
            using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            using (var objects = searcher.Get())
            {
                var result = objects.Cast<ManagementBaseObject>().SingleOrDefault();
                if (result == null)
                    return null;

                var commandLine = result["CommandLine"];
                if (commandLine == null)
                    return null;

                return commandLine.ToString();
            }
        }

        #endregion Methods
    }
}
