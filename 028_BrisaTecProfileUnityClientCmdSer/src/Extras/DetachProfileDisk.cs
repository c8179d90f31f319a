/*
 * Detaches a user's virtual profile disk at logoff and tidies up after it. Run takes a per-user
 * global mutex and calls RunInternal, which resolves the user's SID and reads the disk and mount
 * paths from the registry. If the parent disk file is absent, RunInternal hands off to Vmdk;
 * otherwise it waits out the configured delay and the session's remaining processes, detaches the
 * disk, then deletes the user's registry keys and leftover profile folders. The _inProgress flag
 * lets WaitForDetachProfileDisk hold back a caller until a detach finishes, and
 * ForceStopWaitingForProcesses cuts the waits short.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using System.Management;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    internal class DetachProfileDisk : IDetachProfileDisk
    {
        /// <summary>
        /// Access right passed to OpenProcess in HasExited; only the limited query right is
        /// requested, since only the exit code is read.
        /// </summary>
        [Flags]
        public enum ProcessAccessFlags : uint
        {
            PROCESS_QUERY_LIMITED_INFORMATION = 0x00001000,
        }

        private readonly IAppPaths _appPaths;
        private readonly IComputerInfo _computerInfo;
        private readonly IDetachVirtualDiskV2 _detachVirtualDisk;
        private readonly ILogManager _logManager;
        private readonly IBrivoTraExe _brivoTraExe;
        private readonly IRegistryManager _registryManager;
        private readonly IBrisatecContainerService _brisatecContainerService;

        /// <summary>
        /// True while RunInternal is executing. It is set before any work and cleared in the
        /// finally block, so early returns and exceptions also clear it. InProgress reads it and
        /// WaitForDetachProfileDisk polls it.
        /// </summary>
        private bool _inProgress;

        /// <summary>
        /// When set, the delay loop in RunInternal and the polls in WaitForProcesses stop at their
        /// next check, and the detach goes ahead without waiting further.
        /// </summary>
        public bool ForceStopWaitingForProcesses { get; set; }

        public DetachProfileDisk(
            IAppPaths appPaths, 
            IComputerInfo computerInfo, 
            IDetachVirtualDiskV2 detachVirtualDisk, 
            ILogManager logManager, 
            IBrivoTraExe brivoTraExe,
            IRegistryManager registryManager, 
            IBrisatecContainerService brisatecContainerService)
        {
            _appPaths = appPaths;
            _computerInfo = computerInfo;
            _detachVirtualDisk = detachVirtualDisk;
            _logManager = logManager;
            _brivoTraExe = brivoTraExe;
            _registryManager = registryManager;
            _brisatecContainerService = brisatecContainerService;
        }

        [Log]
        public virtual void Run(int sessionId, string userName, IntPtr userToken, IntPtr environmentBlock, int detachProfileDiskDelay)
        {
            try
            {
                // The Global\ prefix makes the mutex visible across all sessions, so detaches for
                // the same user from different sessions run one at a time. The wait for the lock
                // is 300000 ms, which is five minutes.
                MutexUtil.MutexLock(@"Global\DetachProfileDisk-" + PathUtil.SanitizeFileName(userName), 300000, _logManager, () => { RunInternal(sessionId, userName, userToken, environmentBlock, detachProfileDiskDelay); });
            }
            catch (TimeoutException e)
            {
                // Only a timeout is caught here, because RunInternal handles its own errors. On a
                // timeout the detach is skipped and _inProgress is never set.
                _logManager.WriteError(e);
            }
        }

        [Log]
        public virtual void RunInternal(int sessionId, string userName, IntPtr userToken, IntPtr userEnvironmentBlock, int detachProfileDiskDelay)
        {
            string sid = null;

            try
            {
                _logManager.WriteDebug("setting DetachProfileDisk.InProgress = true");
                _inProgress = true;

                _logManager.WriteDebug($"sessionId               : {sessionId}");
                _logManager.WriteDebug($"userName                : {userName}");
                _logManager.WriteDebug($"userToken               : {userToken}");
                _logManager.WriteDebug($"userEnvironmentBlock    : {userEnvironmentBlock}");
                _logManager.WriteDebug($"detachProfileDiskDelay  : {detachProfileDiskDelay}");

                // An empty name or a failed translation yields null, and the method returns
                // without detaching or cleaning up.
                var securityIdentifier = TryGetSecurityIdentifier(userName);
                if (securityIdentifier == null)
                {
                    _logManager.WriteWarning($"could not translate user '{userName}' into sid, done");
                    return;
                }

                sid = securityIdentifier.ToString();

                _logManager.WriteDebug($"sid                     : {sid}");

                // The lookups are keyed by the SID. The mount path falls back to a default when it
                // is unset, but either disk path may come back null.
                GetProfileDiskPaths(sid, userName, out var parentProfileDiskPath, out var childProfileDiskPath, out var profileMountPath);

                // The envBlock and token returned here are used only for the FileExists check; the
                // detach call below is given the caller's original token and environment block.
                _detachVirtualDisk.ChooseUser(false, false, userToken, userEnvironmentBlock, out var envBlock, out var token);
                var parentProfileDiskPathExists = _detachVirtualDisk.FileExists(parentProfileDiskPath, envBlock, token);

                _logManager.WriteDebug($"parentProfileDiskPathExists : {parentProfileDiskPathExists}");

                // No parent disk file means there is no VHDX disk to detach. The Vmdk path runs
                // instead, and the delay, process wait and cleanup steps are all skipped.
                if (!parentProfileDiskPathExists)
                {
                    _logManager.WriteDebug($"parentProfileDiskPath '{parentProfileDiskPath}' does not exist, will not process Vhdx ProfileDisk unmount");

                    Vmdk(sessionId, userName, sid);

                    return;
                }

                // The delay is slept in 500 ms slices so ForceStopWaitingForProcesses can cut it
                // short, and the total rounds up to a multiple of 500. For example, a delay of
                // 1200 sleeps three times and waits 1500 ms. A zero or negative delay skips the
                // wait.
                if (detachProfileDiskDelay > 0 && !ForceStopWaitingForProcesses)
                {
                    _logManager.WriteDebug($"detachProfileDiskDelay is > 0, will wait for detachProfileDiskDelay '{detachProfileDiskDelay}'...");

                    var delayTotal = detachProfileDiskDelay;
                    var incrementaSleepMs = 500;
                    var timeWaited = 0;
                    while (timeWaited < delayTotal)
                    {
                        if (ForceStopWaitingForProcesses)
                        {
                            _logManager.WriteDebug("ForceStopWaitingForProcesses == true, done waiting for detachProfileDiskDelay");
                            break;
                        }

                        _logManager.WriteDebug($"sleeping for '{incrementaSleepMs}'...");
                        Thread.Sleep(incrementaSleepMs);
                        timeWaited += incrementaSleepMs;
                    }
                    
                    _logManager.WriteDebug("done waiting for detachProfileDiskDelay");
                }

                // The process list is taken only after the delay, so processes that exited during
                // the delay are not waited for.
                WaitForProcesses(sessionId);

                _detachVirtualDisk.Run(
                    userToken,
                    userEnvironmentBlock,
                    false,
                    sid,
                    profileMountPath,
                    parentProfileDiskPath,
                    childProfileDiskPath,
                    null,
                    null);
                
                // Both cleanups run only if the detach returned normally; an exception from it
                // jumps to the catch and skips them.
                CleanUpRegistryEntries(sid);

                CleanUpFolders(userName);
            }
            catch (Exception e)
            {
                _logManager.WriteError("an error occurred running DetachProfileDisk");
                _logManager.WriteError(e);
            }
            finally
            {
                _logManager.WriteDebug("setting DetachProfileDisk.InProgress = false");
                _inProgress = false;
            }
        }

        public bool InProgress()
        {
            return _inProgress;
        }

        /// <summary>
        /// Blocks the caller while a detach runs, polling once a second for up to 300 polls (five
        /// minutes). Each poll passes setStatusToStopPending a checkpoint counting up from 1, so a
        /// stopping service can report progress. After the last poll it returns even if the detach
        /// is still running.
        /// </summary>
        [Log]
        public virtual void WaitForDetachProfileDisk(Action<int> setStatusToStopPending)
        {
            if (InProgress())
            {
                _logManager.WriteDebug("detach profile disk is in progress, will wait");

                var maxWait = 300000;
                var timeWaited = 0;
                var incrementSleepMs = 1000;
                var checkPoint = 1;
                while (InProgress() && (timeWaited < maxWait))
                {
                    _logManager.WriteDebug($"detach profile disk is in progress, waiting for {incrementSleepMs}...");

                    if (setStatusToStopPending != null)
                    {
                        setStatusToStopPending(checkPoint);
                    }

                    Thread.Sleep(incrementSleepMs);

                    timeWaited += incrementSleepMs;
                    checkPoint += 1;
                }

                _logManager.WriteDebug(InProgress()
                    ? "detach profile disk is STILL in progress, gave up waiting"
                    : "detach profile disk is no longer in progress, done waiting");

                return;
            }

            _logManager.WriteDebug("detach profile disk is not progress, nothing to do");
        }
        
        /// <summary>
        /// Waits until every process in the session has exited, apart from a few listed system
        /// processes, polling once a second for up to five minutes. The list is captured once, so
        /// processes started later are not waited for. Owners are looked up through WMI only for
        /// the log lines.
        /// </summary>
        [Log]
        protected virtual void WaitForProcesses(int sessionId)
        {
            if (ForceStopWaitingForProcesses)
            {
                _logManager.WriteDebug("ForceStopWaitingForProcesses is true, done");
                return;
            }

            // Process.GetProcesses returns processes from every session, so filtering on SessionId
            // keeps only the given session's processes.
            var processes = Process.GetProcesses().Where(x => x.SessionId == sessionId).ToList();
            var processesPlus = processes
                .Select(x => new { x.Id, Owner = GetProcessOwner(x.Id), x.SessionId, x.ProcessName, Process = x, })
                .ToList();
            if (processesPlus.Count == 0)
            {
                _logManager.WriteDebug("no processes to wait for, continuing!");
                return;
            }

            Action aLogProcesses = () =>
            {
                _logManager.WriteDebug($"processes '{processesPlus.Count}':");
                foreach (var x in processesPlus)
                {
                    _logManager.WriteDebug($"   {x.SessionId} {x.Id} {x.Owner} {x.ProcessName}");
                }
            };

            _logManager.WriteDebug("initial list");
            aLogProcesses();

            // These names are matched exactly and case-sensitively against Process.ProcessName,
            // which carries no .exe suffix.
            var processesToIgnore = new List<string>
            {
                "winlogon",
                "fontdrvhost",
                "LogonUI",
                "csrss",
                "dwm",
            };

            _logManager.WriteDebug("removing ignored processes from list");

            processesPlus = processesPlus
                .Where(x => !processesToIgnore.Contains(x.ProcessName))
                .ToList();
            aLogProcesses();

            if (processesPlus.Count == 0)
            {
                _logManager.WriteDebug("no more processes to wait for, continuing!");
                return;
            }

            var i = 0;
            // The counter advances by 1000 for each one-second sleep, so the loop runs at most 300
            // times.
            while (i < 300000)
            {
                if (ForceStopWaitingForProcesses)
                {
                    _logManager.WriteDebug("ForceStopWaitingForProcesses == true, done");
                    return;
                }

                Thread.Sleep(1000);
                i += 1000;

                // Exited processes are dropped each round, so the list only shrinks and the log
                // shows what is still running.
                processesPlus = processesPlus
                    .Where(x => !HasExited(x.Process))
                    .ToList();
                if (processesPlus.Count == 0)
                {
                    _logManager.WriteDebug("no more processes to wait for, continuing!");
                    return;
                }
                aLogProcesses();
            }

            _logManager.WriteDebug("gave up waiting for processes, continuing!");
            aLogProcesses();
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetExitCodeProcess(IntPtr hProcess, out uint lpExitCode);

        [DllImport("kernel32.dll")]
        private static extern IntPtr OpenProcess(
            ProcessAccessFlags dwDesiredAccess,
            bool bInheritHandle,
            int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Reads the exit code through a limited-query handle. The process counts as running only
        /// while the code equals 0x103 (STILL_ACTIVE), the value GetExitCodeProcess reports for a
        /// live process; any other code counts as exited. The handle is closed on both branches.
        /// </summary>
        private static bool HasExited(Process process)
        {
            var processHandle = OpenProcess(ProcessAccessFlags.PROCESS_QUERY_LIMITED_INFORMATION, false, process.Id);

            GetExitCodeProcess(processHandle, out var exitCode);

            if (exitCode == 0x00000103)
            {
                CloseHandle(processHandle);
                return false;
            }

            CloseHandle(processHandle);
            return true;
        }
        
        /// <summary>
        /// Deletes the per-SID profile disk keys in both the 64-bit and WOW6432Node locations, plus
        /// the user's Windows ProfileList entry. Absent keys are skipped. Because the try wraps the
        /// whole loop, an error is logged as a warning and no further keys are processed.
        /// </summary>
        [Log(Args = true)]
        protected virtual void CleanUpRegistryEntries(string sid)
        {
            try
            {
                if (string.IsNullOrEmpty(sid))
                {
                    _logManager.WriteDebug("sid is null or empty, done");
                    return;
                }

                var registryKeys = new List<string>
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileDisk\" + sid,
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileDisk\" + sid,
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid
                };

                foreach (var registryKey in registryKeys)
                {
                    if (!_registryManager.HasKey(registryKey, RegistryView.Default))
                    {
                        _logManager.WriteDebug($"key '{registryKey}' does not exist, skipping");
                        continue;
                    }

                    _logManager.WriteDebug($"deleting key '{registryKey}'");
                    _registryManager.DeleteSubKeyTree(registryKey, RegistryView.Default);
                }
            }
            catch (Exception e)
            {
                _logManager.WriteWarning($"DetachProfileDisk.CleanUpRegistryEntries error {e.GetType().Name} {e.Message}");
            }
        }
        
        /// <summary>
        /// Removes leftover profile folders named after the bare user name; for example, CORP\alice
        /// gives C:\Users\alice and C:\Users\ProfileDisk\alice. Each folder first has any hard link
        /// removed through the container service. It is then deleted if empty, and deleted with all
        /// its contents if it holds no ntuser.dat. Errors are caught per folder, so a failure on
        /// the first folder still lets the second be tried.
        /// </summary>
        [Log(Args = true)]
        protected virtual void CleanUpFolders(string username)
        {
            try
            {
                if (string.IsNullOrEmpty(username))
                {
                    _logManager.WriteDebug("username is null or empty, done");
                    return;
                }

                username = SplitUsername(username, out var user, out var domain);
                _logManager.WriteDebug($"username is now '{username}'");

                var folders = new List<string>
                              {
                                  $@"C:\Users\{username}",
                                  $@"C:\Users\ProfileDisk\{username}",
                              };
                foreach (var folder in folders)
                {
                    try
                    {
                        // This runs before the existence check, so it is attempted for both
                        // folders whether or not they exist.
                        _brisatecContainerService.DeleteHardLink(folder);

                        if (!System.IO.Directory.Exists(folder))
                        {
                            _logManager.WriteDebug($"folder '{folder}' does not exist, skipping");
                            continue;
                        }

                        var folderInfo = new System.IO.DirectoryInfo(folder);
                        var folderEmpty = folderInfo.GetFileSystemInfos().Length == 0;
                        if (folderEmpty)
                        {
                            _logManager.WriteDebug($"folder '{folder}' is empty, deleting");
                            System.IO.Directory.Delete(folder);
                        }
                        else
                        {
                            _logManager.WriteDebug($"folder '{folder}' is not empty");
                        }

                        // ntuser.dat is the user's registry hive file. A folder holding it is
                        // kept, and any other folder is removed recursively.
                        var containsNtuserDat = System.IO.File.Exists(System.IO.Path.Combine(folder, "ntuser.dat"));
                        if (!containsNtuserDat)
                        {
                            _logManager.WriteDebug($"folder '{folder}' does not contain ntuser.dat, deleting");
                            System.IO.Directory.Delete(folder, true);
                        }
                        else
                        {
                            _logManager.WriteDebug($"folder '{folder}' does contain ntuser.dat, will not delete");
                        }
                    }
                    catch (Exception e)
                    {
                        _logManager.WriteWarning($"DetachProfileDisk.CleanUpFolders error processing '{folder}' {e.GetType().Name} {e.Message}");
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.WriteWarning($"DetachProfileDisk.CleanUpFolders error {e.GetType().Name} {e.Message}");
            }
        }

        /// <summary>
        /// Asks WMI's Win32_Process GetOwner method for the owner and formats the result as
        /// Domain\User; outArgs receives User at index 0 and Domain at index 1. A non-zero return,
        /// no matching process or any exception gives "?", so logging goes on for processes that
        /// exited or cannot be queried.
        /// </summary>
        internal static string GetProcessOwner(int processId)
        {
            try
            {
                var query = "SELECT * FROM Win32_Process WHERE ProcessID=" + processId;
                var searcher = new ManagementObjectSearcher(query);
                foreach (ManagementObject obj in searcher.Get())
                {
                    var outArgs = new object[2];
                    var returnValue = Convert.ToInt32(obj.InvokeMethod("GetOwner", outArgs));
                    if (returnValue == 0)
                    {
                        return outArgs[1]?.ToString() + "\\" + outArgs[0]?.ToString();
                    }
                }
                return "?";
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Reads the parent disk, child disk and mount paths from the per-SID key. Each value is
        /// taken from the 64-bit key first and from the WOW6432Node copy only when that value is
        /// null. Only the mount path gets a default: with neither value set, CORP\alice maps to
        /// c:\profilediskmounts\alice.
        /// </summary>
        [Log(Args = true)]
        protected void GetProfileDiskPaths(string sid, string username, out string parentProfileDiskPath, out string childProfileDiskPath, out string profileMountPath)
        {
            var pdKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileDisk\" + sid;
            var pdKeyPathWow64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Renvetor Labs\ProfileDisk\" + sid;

            var profileDiskVhdPathA = _registryManager.GetValue(pdKeyPath, "ProfileVhdPath", RegistryView.Default);
            var profileDiskVhdPathB = _registryManager.GetValue(pdKeyPathWow64, "ProfileVhdPath", RegistryView.Default);
            var profileMountPathA = _registryManager.GetValue(pdKeyPath, "ProfileMountPath", RegistryView.Default);
            var profileMountPathB = _registryManager.GetValue(pdKeyPathWow64, "ProfileMountPath", RegistryView.Default);
            var profileChildDiskVhdPathA = _registryManager.GetValue(pdKeyPath, "ProfileChildVhdPath", RegistryView.Default);
            var profileChildDiskVhdPathB = _registryManager.GetValue(pdKeyPathWow64, "ProfileChildVhdPath", RegistryView.Default);

            parentProfileDiskPath = profileDiskVhdPathA ?? profileDiskVhdPathB;
            profileMountPath = profileMountPathA ?? profileMountPathB;
            childProfileDiskPath = profileChildDiskVhdPathA ?? profileChildDiskVhdPathB;

            if (string.IsNullOrEmpty(profileMountPath))
            {
                username = SplitUsername(username, out var user, out var domain);
                _logManager.WriteDebug($"username is now '{username}'");

                profileMountPath = System.IO.Path.Combine("c:\\profilediskmounts", username);
            }

            _logManager.WriteDebug($"profileDiskVhdPathA      : {profileDiskVhdPathA}");
            _logManager.WriteDebug($"profileDiskVhdPathB      : {profileDiskVhdPathB}");
            _logManager.WriteDebug($"profileMountPathA        : {profileMountPathA}");
            _logManager.WriteDebug($"profileMountPathB        : {profileMountPathB}");
            _logManager.WriteDebug($"profileChildDiskVhdPathA : {profileChildDiskVhdPathA}");
            _logManager.WriteDebug($"profileChildDiskVhdPathB : {profileChildDiskVhdPathB}");
            _logManager.WriteDebug($"parentProfileDiskPath    : {parentProfileDiskPath}");
            _logManager.WriteDebug($"profileMountPath         : {profileMountPath}");
            _logManager.WriteDebug($"childProfileDiskPath     : {childProfileDiskPath}");
        }

        /// <summary>
        /// Runs when there is no VHDX parent disk. If the config file names one of the two accepted
        /// disk modes (compared ignoring case), it calls _brivoTraExe.Run with the bare user name
        /// and the SID. It does nothing if the config file is missing, the mode doesn't match, the
        /// user is the account in the service's ObjectName value, or the Remote Desktop Services
        /// role is installed.
        /// </summary>
        [Log]
        public virtual void Vmdk(int sessionId, string userName, string sid)
        {
            if (!System.IO.File.Exists(_appPaths.BrivoTraExeConfig))
            {
                _logManager.WriteDebug($"could not find file '{_appPaths.BrivoTraExeConfig}', done");
                return;
            }

            var diskMode = BrivoTraExeConfig.GetDiskMode(_appPaths.BrivoTraExeConfig);
            var validDiskMode = "FlexDisk".Equals(diskMode, StringComparison.InvariantCultureIgnoreCase) ||
                                "FlexDisk_NO_CSmonitor".Equals(diskMode, StringComparison.InvariantCultureIgnoreCase);

            _logManager.WriteDebug($"diskMode                 : {diskMode}");
            _logManager.WriteDebug($"validDiskMode            : {validDiskMode}");
            if (!validDiskMode)
            {
                _logManager.WriteDebug($"diskMode is not 'FlexDisk' or 'FlexDisk_NO_CSmonitor', done");
                return;
            }

            var objectName = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\ProuNetClientService", "ObjectName", RegistryView.Default);

            _logManager.WriteDebug($"objectName  : {objectName}");

            // When the ObjectName value is missing, objectName is null; Equals then returns false
            // and only the RDS check can skip the call.
            var isUser = userName.Equals(objectName, StringComparison.InvariantCultureIgnoreCase);
            _logManager.WriteDebug($"isUser      : {isUser}");

            var isRds = _computerInfo.IsRemoteDesktopServicesRoleInstalled;
            _logManager.WriteDebug($"isRds       : {isRds}");

            var skipNotifier = isUser || isRds;
            _logManager.WriteDebug($"skipNotifier : {skipNotifier}");
            if (skipNotifier)
            {
                _logManager.WriteDebug("skipNotifier is true, done");
                return;
            }

            // The part after the backslash is taken only for a two-part name. Because of
            // RemoveEmptyEntries, a name like \alice splits into one entry and is passed whole.
            var split = userName.Split(new[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
            var name = split.Length == 2 ? split[1] : userName;

            _logManager.WriteDebug($"name        : {name}");

            _brivoTraExe.Run(name, sid, true);
        }

        /// <summary>
        /// Resolves the account name to a SID through NTAccount.Translate. An empty name, an
        /// unknown account or any other failure returns null instead of throwing.
        /// </summary>
        private static SecurityIdentifier TryGetSecurityIdentifier(string user)
        {
            try
            {
                return string.IsNullOrEmpty(user) ? null : (SecurityIdentifier)new NTAccount(user).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string SplitUsername(string username, out string user, out string domain)
        {
            user = username;
            domain = null;

            if (!username.Contains("\\"))
            {
                return user;
            }

            var split = username.Split(new[] { '\\' });
            if (split.Length == 2)
            {
                user = split[1];
                domain = split[0];
            }
            else
            {
                user = username;
                domain = null;
            }

            return user;
        }
    }
}
