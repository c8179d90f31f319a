/*
 * Attaches FlexApp packages to a user session at logon and detaches them at logoff, for rules
 * whose filters pass. At logon the module either relaunches the client executable as an async
 * child with a copied ini, or, when it is already that child, first runs logoff-style cleanup. It
 * then builds, for each rule, differencing child VHDs over each package's parent VHD, mounts them
 * together under one folder per rule, and replays the mounted content. Logoff reverses that
 * content, unmounts and deletes the child VHDs, and removes the mount folders. FlexAppDiaData
 * derives every path from the package, user name, ini hash and rule index, so logon and logoff
 * find the same locations without sharing state.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class FlexAppDiaModule_6_5_10 : IFlexAppDiaModule_6_5_10
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPlayerExeCommand _playerExeCommand;
        private readonly IServiceManager _serviceManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IVhdExeCommand _vhdExeCommand;

        public FlexAppDiaModule_6_5_10(ILogManager logManager, IFilterModule filterModule, IVhdExeCommand vhdExeCommand, IPlayerExeCommand playerExeCommand, IComputerInfo computerInfo,
            ISettingsManager settingsManager, IServiceManager serviceManager, IModuleErrorHandler moduleErrorHandler, ICommandLineManager commandLineManager,
            IAppPaths appPaths)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _vhdExeCommand = vhdExeCommand;
            _playerExeCommand = playerExeCommand;
            _computerInfo = computerInfo;
            _settingsManager = settingsManager;
            _serviceManager = serviceManager;
            _moduleErrorHandler = moduleErrorHandler;
            _commandLineManager = commandLineManager;
            _appPaths = appPaths;
        }

        /// <summary>
        /// Entry point at logon. Without the AsyncModule setting it only spawns a child process;
        /// the child is started with "/AsyncModule True", so it takes the first branch and does the
        /// real work.
        /// </summary>
        public virtual void Logon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                if (_settingsManager.AsyncModule)
                {
                    if (_settingsManager.AsyncModule && File.Exists(_settingsManager.Ini))
                    {
                        // The ini here is the temporary GUID-named copy made by
                        // LaunchModuleInSeparateAsyncProcess. It is removed before processing
                        // starts, so each copy is consumed once.
                        File.Delete(_settingsManager.Ini);
                    }
                    ProcessLogon(flexAppDias, iniFileNameAndPathHash);
                }
                else
                {
                    LaunchModuleInSeparateAsyncProcess();
                }
            }
        }

        public virtual void Logoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            if (ShouldProcessingBePerformed(flexAppDias))
            {
                // False marks a real logoff, which lets the list-level ProcessLogoff stop the
                // container service.
                ProcessLogoff(flexAppDias, iniFileNameAndPathHash, false);
            }
        }

        /// <summary>
        /// Gate shared by logon and logoff. An empty list never proceeds. On a Remote Desktop
        /// Services host, processing also requires ProuNetClientService to be installed and running
        /// under the same account as the current process. Otherwise at least one rule's filter must
        /// pass.
        /// </summary>
        private bool ShouldProcessingBePerformed(IList<FlexAppDia> flexAppDias)
        {
            if (!flexAppDias.Any())
            {
                return false;
            }
            if (_computerInfo.IsRemoteDesktopServicesRoleInstalled)
            {
                var isProuNetClientServiceInstalled = _serviceManager.IsInstalled("ProuNetClientService");
                _logManager.WriteDebug("IsRemoteDesktopServicesRoleInstalled = true");
                _logManager.WriteDebug($"isProuNetClientServiceInstalled = {isProuNetClientServiceInstalled}");
                if (isProuNetClientServiceInstalled)
                {
                    var serviceUser = _serviceManager.RunningAs("ProuNetClientService");
                    var currentUser = WindowsIdentity.GetCurrent()?.Name ?? "";
                    _logManager.WriteDebug($"currentUser    = {currentUser}");
                    _logManager.WriteDebug($"serviceUser    = {serviceUser}");
                    var currentUserSid = TryGetSecurityIdentifier(currentUser);
                    var serviceUserSid = TryGetSecurityIdentifier(serviceUser);
                    _logManager.WriteDebug($"currentUserSid = {currentUserSid}");
                    _logManager.WriteDebug($"serviceUserSid = {serviceUserSid}");
                    // Accounts are compared by SID string rather than by name, so different
                    // spellings of the same account still match. A SID that cannot be resolved for
                    // either side blocks processing.
                    if (currentUserSid == null || serviceUserSid == null || !currentUserSid.ToString().Equals(serviceUserSid.ToString()))
                    {
                        _logManager.WriteDebug("ProuNetClientService service IS NOT the same as the current user, will not process");
                        return false;
                    }
                    _logManager.WriteDebug("ProuNetClientService service IS the same as the current user, will proceed with processing");
                }
                else
                {
                    _logManager.WriteDebug("ProuNetClientService service is NOT installed, will not process");
                    return false;
                }
            }
            return flexAppDias.Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        /// Returns null for a null or empty name, or when NTAccount.Translate throws, for example
        /// for an unknown account. Callers treat null as "not the same user".
        /// </summary>
        private SecurityIdentifier TryGetSecurityIdentifier(string user)
        {
            try
            {
                return string.IsNullOrEmpty(user) ? null : new NTAccount(user).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            }
            catch (Exception)
            {
                return null;
            }
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void LaunchModuleInSeparateAsyncProcess()
        {
            // Work area under the TEMP folder; CreateDirectory is only reached when the folder is
            // missing.
            var dir = Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // A fresh GUID name per launch keeps ini copies from concurrent logons apart. The
            // child deletes its copy once it starts processing.
            var iniFile = Path.Combine(dir, $"{Guid.NewGuid()}.ini");

            // If no ini exists, the child is still handed this path, even though no file was
            // written to it.
            if (File.Exists(_settingsManager.Ini))
            {
                File.Copy(_settingsManager.Ini, iniFile);
            }

            var exe = _appPaths.ProfileUnityNetClientExe;
            // The child runs only the FlexAppDIA module in Logon mode, reuses this process's
            // FilterResults value and reads the copied ini.
            var args = $"/LogPerModule False /Mode Logon /Module FlexAppDIA /AsyncModule True /FilterResults {_settingsManager.FilterResults} /Ini \"{iniFile}\"";

            _logManager.WriteDebug($"exe  : {exe}");
            _logManager.WriteDebug($"args : {args}");

            _commandLineManager.RunAsync(exe, args);
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            _logManager.WriteInfo("FlexAppDiaModule.ProcessLogon start");

            _logManager.WriteInfo("running logoff logic first to cleanup an previous dia work...");
            // Passing true clears leftovers from an earlier session (reversal, unmount, child VHD
            // and mount folder deletion) without stopping lwlcontainerservice. Rules with no
            // existing child VHD are skipped inside that cleanup.
            ProcessLogoff(flexAppDias, iniFileNameAndPathHash, true);
            _logManager.WriteInfo("finished running logoff logic first to cleanup an previous dia work.");

            for (var i = 0; i < flexAppDias.Count; i++)
            {
                var dia = flexAppDias[i];
                // A for-loop variable is one variable shared by all iterations. Copying it gives
                // each lambda its own index, which becomes the rule's mount subfolder name.
                var i1 = i;
                _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () => ProcessLogon(dia, i1, iniFileNameAndPathHash));
            }

            // After all rules are handled, any existing legacy temp folders are hidden and get the
            // inheritable Users rule from HideDirectory.
            _moduleErrorHandler.Handle(Model.Module.FlexAppDIA,
            () =>
            {
                foreach (var oldDir in _appPaths.FlexAppDiaTempOld)
                {
                    if (Directory.Exists(oldDir))
                    {
                        HideDirectory(oldDir);
                    }
                }
            }
            );

            _logManager.WriteInfo("FlexAppDiaModule.ProcessLogon end");
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ProcessLogoff(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool runAsPartOfLogonCleanup)
        {
            _logManager.WriteInfo("FlexAppDiaModule.ProcessLogoff start");
            for (var i = 0; i < flexAppDias.Count; i++)
            {
                var dia = flexAppDias[i];
                var i1 = i;
                _moduleErrorHandler.Handle(Model.Module.FlexAppDIA, () => ProcessLogoff(dia, i1, iniFileNameAndPathHash, runAsPartOfLogonCleanup));
            }

            // The service stop and the mount parent deletion run only when at least one rule
            // exists.
            if (flexAppDias.Count > 0)
            {
                // The container service is stopped only on a real logoff, and only when it is
                // installed and currently Running.
                if (!runAsPartOfLogonCleanup && _serviceManager.IsInstalled("lwlcontainerservice") && _serviceManager.GetStatus("lwlcontainerservice") == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    _serviceManager.Stop("lwlcontainerservice", 5000);
                }

                // This is the ini-hash folder that holds every rule's index subfolder. Deleting it
                // removes all mount points for this ini at once.
                var mountParentDirectory = FlexAppDiaData.VhdMountParentDirectory(_computerInfo.EnvironmentSystemDrive, iniFileNameAndPathHash, _appPaths);
                _logManager.WriteDebug($"deleting mountParentDirectory = {mountParentDirectory}");
                TryDelete(mountParentDirectory);
                _logManager.WriteDebug($"finished deleting dir = {mountParentDirectory}");
            }
            _logManager.WriteInfo("FlexAppDiaModule.ProcessLogoff end");
        }

        [LogAttribute(Args = true)]
        protected virtual void ProcessLogon(FlexAppDia flexAppDia, int index, string iniFileNameAndPathHash)
        {
            if (!_filterModule.Process(flexAppDia.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // A rule without packages is skipped before any folder is created. This also
            // guarantees that flexAppDiaDatas[0] below exists.
            if (flexAppDia.FlexAppPackages.Count == 0)
            {
                _logManager.WriteDebug("no packages, will not process");
                return;
            }

            var flexAppDiaDatas = new List<FlexAppDiaData>();
            foreach (var flexAppPackage in flexAppDia.FlexAppPackages)
            {
                _logManager.WriteDebug(flexAppPackage);
                _logManager.WriteDebug(flexAppPackage.FlexAppPackage);

                var flexAppDiaData = new FlexAppDiaData(flexAppPackage, _computerInfo.EnvironmentUserName, _computerInfo.EnvironmentSystemDrive, iniFileNameAndPathHash, index, _appPaths);
                flexAppDiaDatas.Add(flexAppDiaData);

                _logManager.WriteDebug(flexAppDiaData);

                // The differencing folder must exist before CreateChild writes the child VHD into
                // it.
                if (!Directory.Exists(flexAppDiaData.ChildVhdPath))
                {
                    Directory.CreateDirectory(flexAppDiaData.ChildVhdPath);
                }

                _logManager.WriteDebug("beginning create child attempts");
                // Child creation goes through Retry.Action with 24 and 5000 and true; every
                // package's child is attempted before the shared mount step.
                Retry.Action(_logManager, 24, 5000, true, () => { _vhdExeCommand.CreateChild(flexAppDiaData.ParentVhdFileNameAndPath, flexAppDiaData.ChildVhdFileNameAndPath); });
                _logManager.WriteDebug("completed create child attempts");
            }

            var mountRootDirectory = _appPaths.FlexAppDiaTemp;
            _logManager.WriteDebug($"mountRootDirectory={mountRootDirectory}");

            if (!Directory.Exists(mountRootDirectory))
            {
                Directory.CreateDirectory(mountRootDirectory);
            }

            // The root is hidden and given the inheritable Users access rule on every logon, even
            // when it already existed.
            HideDirectory(mountRootDirectory);

            // Every FlexAppDiaData for one rule shares this path, because it depends only on the
            // ini hash and rule index, not on the package. Index 2 under hash folder H gives
            // FlexAppDiaTempVhdMount\H\2.
            var mountDiaRuleDirectory = flexAppDiaDatas[0].ChildVhdMountUnderHerePath;

            _logManager.WriteDebug($"mountDiaRuleDirectory = {mountDiaRuleDirectory}");

            // Delete-then-create guarantees an empty mount folder. Without it, stale subfolders
            // from an earlier mount would change the replay decision below.
            if (Directory.Exists(mountDiaRuleDirectory))
            {
                _logManager.WriteDebug($"Deleting mount folder {mountDiaRuleDirectory}");
                Directory.Delete(mountDiaRuleDirectory, true);
            }

            _logManager.WriteDebug($"Creating mount folder {mountDiaRuleDirectory}");
            Directory.CreateDirectory(mountDiaRuleDirectory);

            _logManager.WriteDebug("beginning mount attempts");
            // All child VHDs of the rule are mounted in one call under the same folder. The second
            // delegate passed to Retry.Action unmounts every child VHD of the rule.
            Retry.Action(_logManager, 24, 5000, true, () => { _vhdExeCommand.Mount(flexAppDiaDatas.Select(x => x.ChildVhdFileNameAndPath).ToList(), flexAppDiaDatas[0].ChildVhdMountUnderHerePath); },
             () =>
             {
                 foreach (var flexAppDiaData in flexAppDiaDatas)
                 {
                     _vhdExeCommand.Unmount(flexAppDiaData.ChildVhdFileNameAndPath, true, null, null);
                 }
             });
            _logManager.WriteDebug("completed mount attempts");

            var subfolders = new List<string>();
            // Hidden subfolders are excluded, so only visible mounted content decides how replay
            // is split.
            foreach (var subdir in Directory.GetDirectories(mountDiaRuleDirectory))
            {
                if ((new DirectoryInfo(subdir).Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    _logManager.WriteDebug($"skipping folder, folder is hidden.  folder = {subdir}");
                }
                else
                {
                    subfolders.Add(subdir);
                }
            }

            // Zero or one visible subfolder replays the whole mount folder once. Two visible
            // subfolders, such as A and B, give two replays, one per subfolder.
            if (subfolders.Count <= 1)
            {
                _logManager.WriteDebug("did not find multiple subfolders under mountDiaRuleDirectory");
                _playerExeCommand.ReplayAsync(mountDiaRuleDirectory, false, null);
            }
            else
            {
                _logManager.WriteDebug("found multiple subfolders under mountDiaRuleDirectory");
                foreach (var subfolder in subfolders)
                {
                    _playerExeCommand.ReplayAsync(subfolder, false, null);
                }
            }
        }


        [LogAttribute(Args = true)]
        protected virtual void ProcessLogoff(FlexAppDia flexAppDia, int index, string iniFileNameAndPathHash, bool runAsPartOfLogonCleanup)
        {
            // Uses the same filter and path derivation as logon, so the paths computed here match
            // what logon created.
            if (!_filterModule.Process(flexAppDia.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            var list = new List<FlexAppDiaData>();

            foreach (var flexAppPackage in flexAppDia.FlexAppPackages)
            {
                _logManager.WriteDebug(flexAppPackage);
                _logManager.WriteDebug(flexAppPackage.FlexAppPackage);

                var flexAppDiaData = new FlexAppDiaData(flexAppPackage, _computerInfo.EnvironmentUserName, _computerInfo.EnvironmentSystemDrive, iniFileNameAndPathHash, index, _appPaths);
                list.Add(flexAppDiaData);

                _logManager.WriteDebug(flexAppDiaData);
            }

            // If no child VHD file exists, nothing was attached for this rule. The method returns
            // early, which also keeps list[0] below from being read on an empty list.
            if (!list.Any(x => File.Exists(x.ChildVhdFileNameAndPath)))
            {
                _logManager.WriteDebug("no matching child vhd's found, will not try to reverse, unmount, delete");
                return;
            }

            // VhdCapDirectory is the rule's mount folder, identical for every package. Distinct
            // therefore reduces this to one Reverse per rule.
            foreach (var dir in list.Select(x => x.VhdCapDirectory).Distinct())
            {
                _playerExeCommand.Reverse(dir, true, null);
            }

            // Only packages whose child VHD still exists are unmounted. Their whole differencing
            // folder is then removed, not just the VHD file.
            foreach (var flexAppDiaData in list)
            {
                if (File.Exists(flexAppDiaData.ChildVhdFileNameAndPath))
                {
                    _vhdExeCommand.Unmount(flexAppDiaData.ChildVhdFileNameAndPath, true, null, null);
                    TryDelete(flexAppDiaData.ChildVhdPath);
                }
            }

            var vhdMountRootUnderHerePath = list[0].ChildVhdMountUnderHerePath;

            _logManager.WriteDebug($"deleting dir = {vhdMountRootUnderHerePath}");
            TryDelete(vhdMountRootUnderHerePath);
            _logManager.WriteDebug($"finished deleting dir = {vhdMountRootUnderHerePath}");
        }

        /// <summary>
        /// Sets the Hidden attribute when missing and adds an allow rule granting BUILTIN\Users
        /// FullControl. The rule is ContainerInherit | ObjectInherit with InheritOnly, so it
        /// applies to subfolders and files but not to the folder itself. Nothing happens when the
        /// folder does not exist.
        /// </summary>
        [LogAttribute(Args = true)]
        protected virtual void HideDirectory(string directory)
        {
            if (Directory.Exists(directory))
            {
                var directoryInfo = new DirectoryInfo(directory);
                if ((directoryInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    _logManager.WriteDebug("hiding directory");
                    directoryInfo.Attributes |= FileAttributes.Hidden; // hide mountDir if not hidden
                }

                _logManager.WriteDebug("setting directory permissions");
                var dSecurity = directoryInfo.GetAccessControl();
                var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                dSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(users, System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow));
                directoryInfo.SetAccessControl(dSecurity);
            }
        }

        /// <summary>
        /// Recursively deletes a folder through Retry.Action (10, 1000, false). A missing folder
        /// only logs a debug line. A folder that survives all attempts logs a warning instead of
        /// throwing.
        /// </summary>
        private void TryDelete(string directory)
        {
            if (Directory.Exists(directory))
            {
                _logManager.WriteDebug($"deleting dir {directory}");
                Retry.Action(_logManager, 10, 1000, false,
                    () => { if (Directory.Exists(directory)) Directory.Delete(directory, true); }
                );

                if (Directory.Exists(directory))
                {
                    _logManager.WriteWarning($"unable to delete dir max tries exceeded");
                }
            }
            else
            {
                _logManager.WriteDebug($"dir {directory} does not exist, no need to delete");
            }
        }

        /// <summary>
        /// Derives all per-package paths. With VhdName "Office.vhd", user "user1", sanitized hash
        /// "abc" and index 0: the child folder is DifferencingPath\Office-Temp, the child file is
        /// Office-user1abc.vhd in it, the parent is VhdPath\Office.vhd, and the mount folder is
        /// FlexAppDiaTempVhdMount\&lt;short hash&gt;\0.
        /// </summary>
        internal class FlexAppDiaData
        {
            public FlexAppDiaData(FlexAppDiasToFlexAppPackages flexAppDiasToFlexAppPackages, string environmentUserName, string environmentSystemDrive, string iniFileNameAndPathHash, int flexappDiaRuleIndex,
                IAppPaths appPaths)
            {
                var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(flexAppDiasToFlexAppPackages.FlexAppPackage.VhdName);
                var diffDir = fileNameWithoutExtension + "-Temp";
                var sanitizedIniFileNameAndPathHash = PathUtil.SanitizeFileName(iniFileNameAndPathHash);
                // The user name and the sanitized hash are joined with no separator between them.
                // This makes each child VHD file specific to the user and the ini.
                var vhdName = fileNameWithoutExtension + "-" + environmentUserName + sanitizedIniFileNameAndPathHash + ".vhd";

                ChildVhdPath = Path.Combine(flexAppDiasToFlexAppPackages.DifferencingPath, diffDir);
                ParentVhdFileNameAndPath = Path.Combine(flexAppDiasToFlexAppPackages.FlexAppPackage.VhdPath, flexAppDiasToFlexAppPackages.FlexAppPackage.VhdName);
                ChildVhdFileNameAndPath = Path.Combine(ChildVhdPath, vhdName);

                var vhdMountRootUnderHerePath = VhdMountParentDirectory(environmentSystemDrive, iniFileNameAndPathHash, appPaths);
                // The invariant culture keeps the index folder name as plain digits whatever the
                // locale.
                ChildVhdMountUnderHerePath = Path.Combine(vhdMountRootUnderHerePath, flexappDiaRuleIndex.ToString(CultureInfo.InvariantCulture));

                // The capture directory handed to Reverse is the mount folder itself.
                VhdCapDirectory = ChildVhdMountUnderHerePath;
            }

            public string ParentVhdFileNameAndPath { get; }
            public string ChildVhdPath { get; }
            public string ChildVhdFileNameAndPath { get; }
            public string ChildVhdMountUnderHerePath { get; }
            public string VhdCapDirectory { get; }

            /// <summary>
            /// Static, so the list-level logoff can compute the ini-hash folder without a package.
            /// The hash is passed through ToShortGuid and sanitized before being joined to
            /// FlexAppDiaTempVhdMount.
            /// </summary>
            public static string VhdMountParentDirectory(string environmentSystemDrive, string iniFileNameAndPathHash, IAppPaths appPaths)
            {
                var sanitizedShortIniFileNameAndPathHash = PathUtil.SanitizeFileName(iniFileNameAndPathHash.ToShortGuid());
                var vhdMountRootUnderHerePath = Path.Combine(appPaths.FlexAppDiaTempVhdMount, sanitizedShortIniFileNameAndPathHash);
                return vhdMountRootUnderHerePath;
            }
        }
    }
}
