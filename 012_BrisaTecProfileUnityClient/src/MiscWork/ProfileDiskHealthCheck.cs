/*
 * Checks at logon that a user who should have a ProfileUnity profile disk really has it mounted.
 * Otherwise it warns the user, starts a logoff and exits. Run skips the check when the setting is
 * off or the user is LocalSystem. It then asks ShouldProfileDiskBeAttached, which uses the network
 * provider order and the assignments in the BrivoTra config file, and which uses
 * IsCurrentUserSidMemberOfGroup for group matches. A disk is taken as mounted when the resolved
 * final path of the user's Ntuser.dat lies under C:\ProfileDiskMounts. GetFinalPathName finds that
 * path through the Win32 GetFinalPathNameByHandle call on a handle from the file manager.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.IO;

using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Module.MessageBox;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Common.Files;

namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    internal class ProfileDiskHealthCheck : IProfileDiskHealthCheck
    {
        #region Fields

        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;
        private readonly IMessageBoxShow _messageBoxShow;
        private readonly IRegistryManager _registryManager;
        private readonly ISettingsManager _settingsManager;
        private readonly IWin32FileManager _win32FileManager;

        #endregion Fields

        #region Constructors

        public ProfileDiskHealthCheck(IAppPaths appPaths, ICommandLineManager commandLineManager, IMessageBoxShow messageBoxShow, ILogManager logManager, IRegistryManager registryManager, ISettingsManager settingsManager, IWin32FileManager win32FileManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _messageBoxShow = messageBoxShow;
            _logManager = logManager;
            _registryManager = registryManager;
            _settingsManager = settingsManager;
            _win32FileManager = win32FileManager;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/aa366789(v=vs.85).aspx
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern UInt32 GetFinalPathNameByHandle(IntPtr hFile, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpszFilePath, UInt32 cchFilePath, UInt32 dwFlags);

        [Log]
        public virtual void Run()
        {
            if (!_settingsManager.ProfileDiskHealthCheck)
            {
                _logManager.WriteDebug("ProfileDiskHealthCheck == false, done");
                return;
            }

            // The account name is turned into a SID. If that translation fails, currentUserSid is
            // null, the LocalSystem test does not match, and a null SID can never match an
            // exclusion later.
            var currentUser = GetCurrentUser();
            var currentUserSid = TryGetSecurityIdentifier(currentUser)?.ToString();
            _logManager.WriteDebug("currentUser    : " + currentUser);
            _logManager.WriteDebug("currentUserSid : " + currentUserSid);

            // Compares the string form of the SID with the well-known LocalSystem SID, so system
            // processes never trigger the check.
            if (currentUserSid == new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).ToString())
            {
                _logManager.WriteDebug("current user is local system, done");
                return;
            }

            string profileDiskPath;
            var shouldProfileDiskBeAttached = ShouldProfileDiskBeAttached(currentUserSid, out profileDiskPath);
            _logManager.WriteDebug($"shouldProfileDiskBeAttached : {shouldProfileDiskBeAttached}");
            _logManager.WriteDebug("profileDiskPath             : " + profileDiskPath);

            if (!shouldProfileDiskBeAttached)
            {
                _logManager.WriteDebug("no profile disk should be attached, done");
                return;
            }

            _logManager.WriteDebug("there should be a profile disk attached, checking...");

            // Fixed mount root. Its absence counts as a failed mount, not a reason to skip.
            var profileDiskMountDir = @"C:\ProfileDiskMounts";
            _logManager.WriteDebug("profileDiskMountDir : " + profileDiskMountDir);

            if (!Directory.Exists(profileDiskMountDir))
            {
                _logManager.WriteWarning("profileDiskMountDir does not exist, problem!");
                WarnAndLogoff();
                return;
            }

            // Ntuser.dat in the profile folder is the file used to test where the profile really
            // lives.
            var ntuserdat = @"%userprofile%\Ntuser.dat";
            _logManager.WriteDebug("ntuserdat : " + ntuserdat);

            ntuserdat = Environment.ExpandEnvironmentVariables(ntuserdat);
            _logManager.WriteDebug("ntuserdat : " + ntuserdat);

            if (!File.Exists(ntuserdat))
            {
                _logManager.WriteWarning("ntuserdat does not exist, dont know what to do");
                WarnAndLogoff();
                return;
            }

            var finalPath = GetFinalPathName(ntuserdat);
            _logManager.WriteDebug("finalPath : " + finalPath);

            // With flags 0 the API returns a path starting with \\?\. That is why the prefix is
            // added before comparing, ignoring case. For example, \\?\c:\profilediskmounts\...
            // passes and \\?\C:\Users\... fails.
            if (finalPath.StartsWith(@"\\?\" + profileDiskMountDir, StringComparison.InvariantCultureIgnoreCase))
            {
                _logManager.WriteDebug("final path of ntuserdat starts with profileDiskMountDir, mount was successful");
                return;
            }

            _logManager.WriteWarning("final path of ntuserdat does not start with profileDiskMountDir, problem!");
            WarnAndLogoff();
        }

        [Log]
        protected virtual void WarnAndLogoff()
        {
            // The process ends at the end of this method, so a caller's next statement after
            // WarnAndLogoff never runs. The return after each call is only reached if Exit is
            // bypassed.
            _logManager.WriteDebug("displaying error message box");

            // The box is shown first with a timeout of 60. Only after Show returns is the logoff
            // command started and the process ended.
            _messageBoxShow.Show(new Client.Common.Model.MessageBox
            {
                WindowTitle = "ProfileUnity ProfileDisk Error",
                Message = "A ProfileUnity ProfileDisk should have been attached on logon, it was not!  Please contact your administrator.  You will now be logged off.",
                Style = MessageBoxStyleType.Informational,
                Timeout = 60
            });

            _logManager.WriteDebug("launching brisatec logoff.exe");
            // Started without waiting for it, so the exit below can happen while logoff.exe is
            // still starting.
            _commandLineManager.RunAsync("logoff.exe", "");

            _logManager.WriteDebug("killing this program");
            Environment.Exit(1);
        }

        /// <summary>
        /// Returns true and sets profileDiskPath when a disk should be attached. Any false result
        /// leaves the path null.
        /// </summary>
        [Log]
        protected virtual bool ShouldProfileDiskBeAttached(string currentUserSid, out string profileDiskPath)
        {
            _logManager.WriteDebug("currentUserSid : " + currentUserSid);

            profileDiskPath = null;

            // Both the network provider registration and the config file must be present before
            // any assignment is read.
            if (!IsBrisatecCredMgrConfigured())
            {
                _logManager.WriteDebug("BrisatecCredMgr is not configured, returning false");
                return false;
            }

            if (!File.Exists(_appPaths.BrivoTraExeConfig))
            {
                _logManager.WriteDebug("could not find file '" + _appPaths.BrivoTraExeConfig + "', returning false");
                return false;
            }

            var assignments = BrivoTraExeConfig.GetAssignments(_appPaths.BrivoTraExeConfig);

            // With no assignments at all, every user is covered if the config has a
            // VirtualDiskPath. An empty path means no disk.
            if (assignments == null || assignments.Count == 0)
            {
                profileDiskPath = BrivoTraExeConfig.GetVirtualDiskPath(_appPaths.BrivoTraExeConfig);

                if (string.IsNullOrEmpty(profileDiskPath))
                {
                    _logManager.WriteDebug("assignments is empty but VirtualDiskPath is empty too, returning false");
                    return false;
                }

                _logManager.WriteDebug("assignments is empty, returning true");
                return true;
            }

            _logManager.WriteDebug("listing assignments...");
            foreach (var assignment in assignments)
            {
                _logManager.WriteDebug("Sid  : " + assignment.Sid);
                _logManager.WriteDebug("Name : " + assignment.Name);
                _logManager.WriteDebug("Kind : " + assignment.Kind);
                _logManager.WriteDebug("Path : " + assignment.Path);
            }

            _logManager.WriteDebug("checking if current sid is excluded...");
            // Exclusions are scanned across all assignments before any inclusion. An exclusion for
            // the user's own SID therefore wins wherever it sits in the list. It is compared with
            // the user SID only, not with group SIDs.
            foreach (var assignment in assignments)
            {
                if (assignment.Kind == "exclusion" && assignment.Sid.Equals(currentUserSid, StringComparison.InvariantCultureIgnoreCase))
                {
                    _logManager.WriteDebug("Sid  : " + assignment.Sid);
                    _logManager.WriteDebug("Name : " + assignment.Name);
                    _logManager.WriteDebug("current sid is equal to assignment sid and is an exclusion rule, returning false");
                    return false;
                }
            }

            _logManager.WriteDebug("checking if current sid is part of included group...");
            // The first non-exclusion assignment whose SID is one of the user's token groups
            // decides the result and supplies the disk path. For example, if the user belongs to
            // groups A and B and the list is B then A, B's path is used.
            foreach (var assignment in assignments)
            {
                if (assignment.Kind != "exclusion" && IsCurrentUserSidMemberOfGroup(assignment.Sid))
                {
                    _logManager.WriteDebug("Sid  : " + assignment.Sid);
                    _logManager.WriteDebug("Name : " + assignment.Name);
                    _logManager.WriteDebug("current sid is a member of assignment sid group, returning true");

                    profileDiskPath = assignment.Path;
                    return true;
                }
            }

            _logManager.WriteDebug("there were no assignments matching current sid, returning false");
            return false;
        }

        [Log]
        protected virtual bool IsCurrentUserSidMemberOfGroup(string groupSid)
        {
            _logManager.WriteDebug($"groupSid       : {groupSid}");

            _logManager.WriteDebug("getting currentUser");
            // Uses the groups of the current process token, so it checks the process identity, not
            // a separately supplied SID.
            var currentIdentity = WindowsIdentity.GetCurrent();

            _logManager.WriteDebug("getting groups");
            var identityReferenceCollection = currentIdentity.Groups;

            if (identityReferenceCollection == null)
            {
                _logManager.WriteDebug("no groups, returning false");
                return false;
            }

            _logManager.WriteDebug("looping thru user groups looking for match");
            foreach (var identityReference in identityReferenceCollection)
            {
                // Each group is translated to an account name as well as a SID; an untranslatable
                // group name falls back to the raw SID value for logging.
                string currentGroupName;
                try { currentGroupName = identityReference.Translate(typeof(NTAccount)).Value; }
                catch (SystemException) { currentGroupName = identityReference.Value; }

                // The token groups are compared as SID strings, ignoring case, with the
                // assignment's SID.
                var currentGroupSid = ((SecurityIdentifier)identityReference.Translate(typeof(SecurityIdentifier))).ToString();

                if (groupSid.Equals(currentGroupSid, StringComparison.InvariantCultureIgnoreCase))
                {
                    _logManager.WriteDebug("   currentGroupName : " + currentGroupName);
                    _logManager.WriteDebug("   currentGroupSid  : " + currentGroupSid);
                    _logManager.WriteDebug("current group sid is equal to groupSid, returning true");
                    return true;
                }
            }

            _logManager.WriteDebug("the current user was not a member of the group sid ");
            return false;
        }

        [Log]
        protected virtual bool IsBrisatecCredMgrConfigured()
        {
            // A missing value becomes an empty string, so Contains returns false instead of
            // failing. The match is a case-sensitive substring of the comma-separated provider
            // list.
            var providerOrder = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order", "ProviderOrder", Microsoft.Win32.RegistryView.Default) ?? "";

            _logManager.WriteDebug("providerOrder          : " + providerOrder);

            var result = providerOrder.Contains("BrisatecCredMgr");

            _logManager.WriteDebug($"isBrisatecCredMgrConfigured : {result}");

            return result;
        }

        [Log]
        protected string GetFinalPathName(string file)
        {
            _logManager.WriteDebug("file : " + file);

            // Returns null for a missing file. Run checks that the file exists before calling, so
            // a null is not expected there.
            if (!File.Exists(file))
            {
                _logManager.WriteWarning("file does not exist, cannot get final path");
                return null;
            }

            using (var safeFileHandle = _win32FileManager.OpenQuery(file))
            {
                //https://msdn.microsoft.com/en-us/library/aa363788(v=vs.85).aspx
                var finalPath = new System.Text.StringBuilder(512);
                UInt32 returnValue = GetFinalPathNameByHandle(safeFileHandle.DangerousGetHandle(), finalPath, (UInt32)finalPath.Capacity, 0);
                return finalPath.ToString();
            }
        }

        /// <summary>
        /// Returns null for an empty name or for any failure to translate the account to a SID,
        /// instead of throwing.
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

        private static string GetCurrentUser()
        {
            var currentUser = WindowsIdentity.GetCurrent();

            return currentUser.Name;
        }

        #endregion Methods
    }
}
