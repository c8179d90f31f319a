/*
 * Refreshes the signed-in user's session after profile data is applied. Refresh first runs the
 * optional desktop steps synchronously, in order: apply a pending UI language, run a refresh
 * helper executable, create a Protected Storage key for a SID, reapply the keyboard layout through
 * a locale tool, and call UpdatePerUserSystemParameters. It then reconnects mapped network drives
 * listed under HKCU\Network on a background task with a bounded wait, giving each drive its own
 * bounded wait. Reconnection goes through mpr.dll, and the shell is told about each drive through
 * shell32.
 */
#region Imports

using BrisaTec.ProfileUnity.Client.Framework;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

#endregion

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.Refresh
{
    internal class PortabilityRefresh : IPortabilityRefresh
    {
        #region Fields

        private readonly BrisaTec.Sys.Io.Cloud.Win.IWinFileSystem _localFileSystem;
        private readonly IAppPaths _appPaths;
        private readonly IComputerInfo _computerInfo;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;
        private readonly ISettingsManager _settingsManager;

        #endregion

        #region Constructor

        public PortabilityRefresh(ILogManager logManager, IRegistryManager registryManager,
            BrisaTec.Sys.Io.Cloud.Win.IWinFileSystem localFileSystem, ISettingsManager settingsManager,
            IComputerInfo computerInfo, IAppPaths appPaths, ICommandLineManager commandLineManager)
        {
            _logManager = logManager;
            _registryManager = registryManager;
            _localFileSystem = localFileSystem;
            _settingsManager = settingsManager;
            _computerInfo = computerInfo;
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
        }

        #endregion

        #region Functions

        [Log]
        public virtual void Refresh(bool performMappedDriveRefresh, bool performDesktopRefresh)
        {
            // The desktop steps carry no time limit of their own and finish before the drive work
            // starts.
            DesktopRefresh(performDesktopRefresh);
            // The wait has a time limit so a hanging network call cannot block sign-in. When it
            // expires the task keeps running in the background and Refresh returns. The limit is 2
            // × DriveMappingMapTimeoutInMs milliseconds, so a value of 5000 gives 10
            // seconds.
            Task.Run(() =>
            {
                MappedDrivesRefresh(performMappedDriveRefresh);
            }).Wait(TimeSpan.FromMilliseconds(2 * _settingsManager.DriveMappingMapTimeoutInMs));
        }

        [Log(Args = true)]
        protected virtual void MappedDrivesRefresh(bool performMappedDriveRefresh)
        {
            if (!performMappedDriveRefresh)
            {
                _logManager.WriteDebug("performMappedDriveRefresh == false, done");
                return;
            }
            // Each subkey name under HKCU\Network is taken as a drive letter; that letter's key
            // holds the RemotePath value read below.
            var mapped_drive_keys = _registryManager.GetSubKeys("HKEY_CURRENT_USER\\Network", RegistryView.Default);
            // A null or empty list ends the drive refresh without logging.
            if (mapped_drive_keys == null || mapped_drive_keys.Length == 0)
            {
                return;
            }
            foreach (var mapped_drive_key in mapped_drive_keys)
            {
                // Drives are handled one after another, each waited on for up to
                // DriveMappingMapTimeoutInMs; a drive that runs longer keeps going in the
                // background while the next one starts. With 5000 ms and three hanging drives the
                // loop can take 15 seconds, past the 10-second limit in Refresh, which then
                // returns while the loop continues.
                Task.Run(() =>
                {
                    MappedDriveRefresh(mapped_drive_key);
                }).Wait(TimeSpan.FromMilliseconds(_settingsManager.DriveMappingMapTimeoutInMs));
            }
        }

        [Log(Args = true)]
        protected virtual void MappedDriveRefresh(string mappedDriveKey)
        {
            // A key named L becomes "L:", the form both native calls expect; if that drive already
            // answers, nothing is done.
            var drive = mappedDriveKey + ":";
            if (_localFileSystem.Directory.Exists(drive))
            {
                return;
            }
            _logManager.WriteDebug("found drive letter '" + drive +
                                  "' in registry that is not available, attempting to restore connection...");
            try
            {
                var remotePath = _registryManager.GetValue("HKEY_CURRENT_USER\\Network\\" + mappedDriveKey, "RemotePath",
                    RegistryView.Default);
                _logManager.WriteDebug("remotePath       : " + remotePath);
                // The share is checked first so that no reconnect is tried against an unreachable
                // remote path.
                var remotePathExists = _localFileSystem.Directory.Exists(remotePath);
                _logManager.WriteDebug($"remotePathExists : {remotePathExists}");
                if (!remotePathExists)
                {
                    _logManager.WriteDebug("remotePath does not exist, will not attempt to reconnect, done");
                    return;
                }
                // A positive result from the restore throws Win32Exception, which the catch below
                // turns into a log entry, so one failing drive does not stop the loop.
                NativeMethods.RestoreSingleConnection(drive);
                // Tells the shell a drive was added, so views such as Explorer can pick up the
                // reconnected letter.
                NativeMethods.DriveChanged(drive);
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("restore single connection failed with:");
                _logManager.WriteDebug(ex);
            }
            // Success is judged by checking the drive again, whether or not an exception was
            // logged.
            if (_localFileSystem.Directory.Exists(drive))
            {
                _logManager.WriteDebug("successfully restored connection");
                return;
            }
            _logManager.WriteDebug("failed to restore connection restored connection");
        }

        [Log(Args = true)]
        protected virtual void DesktopRefresh(bool performDesktopRefresh)
        {
            if (!performDesktopRefresh)
            {
                _logManager.WriteDebug("performDesktopRefresh == false, done");
                return;
            }
            FixupMUI();
            RunDotNetRefreshExe();
            EnablePasswords();
            RefreshKeyboard();
            RefreshSystem();
        }

        [Log]
        protected virtual void FixupMUI()
        {
            var muiLangId = _registryManager.GetValue("HKEY_CURRENT_USER\\Control Panel\\Desktop", "MultiUILanguageID",
                RegistryView.Default);
            var muiLangPending = _registryManager.GetValue("HKEY_CURRENT_USER\\Control Panel\\Desktop",
                "MUILanguagePending", RegistryView.Default);
            _logManager.WriteDebug("muiLangId      : " + muiLangId);
            _logManager.WriteDebug("muiLangPending : " + muiLangPending);
            // With no pending language there is nothing to apply.
            if (string.IsNullOrEmpty(muiLangPending))
            {
                _logManager.WriteDebug("muiLangPending is null or empty, done");
                return;
            }
            // String equality compares values, so an already-applied language is not written
            // again.
            if (muiLangId == muiLangPending)
            {
                _logManager.WriteDebug("muiLangId == muiLangPending, done");
                return;
            }
            _logManager.WriteDebug("setting MultiUILanguageID to '" + muiLangPending + "'");
            // The pending language is copied into MultiUILanguageID as a REG_SZ value;
            // MUILanguagePending itself is not cleared here.
            _registryManager.SetValue("HKEY_CURRENT_USER\\Control Panel\\Desktop", "MultiUILanguageID", muiLangPending,
                RegistryValueKind.String, RegistryView.Default);
        }

        [Log]
        protected virtual void RunDotNetRefreshExe()
        {
            // The helper runs with no arguments; its path comes from IAppPaths.
            var command = _appPaths.BrisaTecProfileUnityClientRefreshExe;
            var arguments = "";
            _commandLineManager.RunAndLogOutput(command, arguments);
        }

        [Log]
        protected virtual void EnablePasswords()
        {
            var sid = _computerInfo.Sid;
            var key = @"HKEY_CURRENT_USER\Software\Microsoft\Protected Storage System Provider\" + sid;
            _logManager.WriteDebug("creating key '" + key + "'");
            // Creates the key for the SID supplied by IComputerInfo; no values are written under
            // it here.
            _registryManager.CreateSubKey(key, RegistryView.Default);
        }

        [Log]
        protected virtual void RefreshKeyboard()
        {
            var keyboardPreload = _registryManager.GetValue("HKEY_CURRENT_USER\\Keyboard Layout\\Preload", "1",
                RegistryView.Default);
            // Trace: with Preload "12345678" and no substitute, Right gives "5678" and the
            // arguments become "00005678 00005678"; when a substitute exists, it replaces the
            // second half unchanged.
            var keyboardPreloadRight4 = Right(keyboardPreload, 4);
            // The substitute is looked up by the full Preload string as the value name.
            var keyboardSubstitute = _registryManager.GetValue("HKEY_CURRENT_USER\\Keyboard Layout\\Substitutes",
                keyboardPreload, RegistryView.Default);
            _logManager.WriteDebug("keyboardPreload       : " + keyboardPreload);
            _logManager.WriteDebug("keyboardPreloadRight4 : " + keyboardPreloadRight4);
            _logManager.WriteDebug("keyboardSubstitute    : " + keyboardSubstitute);
            var command = _appPaths.SetLocaleExe;
            string arguments;
            if (string.IsNullOrEmpty(keyboardSubstitute))
            {
                arguments = "0000" + keyboardPreloadRight4 + " 0000" + keyboardPreloadRight4;
            }
            else
            {
                arguments = "0000" + keyboardPreloadRight4 + " " + keyboardSubstitute;
            }
            _commandLineManager.RunAndLogOutput(command, arguments);
        }

        [Log]
        protected virtual void RefreshSystem()
        {
            const string command = "%windir%\\System32\\rundll32.exe";
            const string arguments = "user32.dll,UpdatePerUserSystemParameters";
            // The %windir% placeholder is expanded before the call, so RunAndLogOutput receives a
            // full path.
            _commandLineManager.RunAndLogOutput(Environment.ExpandEnvironmentVariables(command), arguments);
        }

        private static string Right(string str, int length)
        {
            // Null becomes empty, and a string shorter than length comes back whole: Right("ab",
            // 4) is "ab".
            str = str ?? string.Empty;
            return str.Length < length ? str : str.Substring(str.Length - length, length);
        }

        #endregion

        #region Nested Type: NativeMethods

        /// <summary>
        /// Thin P/Invoke wrappers for restoring a remembered network connection and notifying the
        /// shell.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Windows SDK values: SHCNE_DRIVEADD reports a drive added, SHCNF_PATH says the items
            /// are Unicode path strings, and SHCNF_FLUSHNOWAIT flushes queued notifications without
            /// waiting.
            /// </summary>
            private const int SHCNE_DRIVEADD = 0x00000100;
            private const int SHCNF_PATH = 0x0005;
            private const int SHCNF_FLUSHNOWAIT = 0x2000;

            [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern int WNetRestoreSingleConnectionW(IntPtr phWnd, IntPtr psLocalDrive);

            [DllImport("shell32.dll")]
            private static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

            // expects single-character drive letter with colon: "L:"
            public static void RestoreSingleConnection(string drive)
            {
                // Zero means success; any positive value is a Win32 error code passed to
                // Win32Exception for its message.
                var r = WNetRestoreSingleConnectionW(IntPtr.Zero, Marshal.StringToHGlobalUni(drive));
                if (r > 0)
                {
                    throw new Win32Exception(r);
                }
            }

            // expects single-character drive letter with colon: "L:"
            public static void DriveChanged(string drive)
            {
                SHChangeNotify(
                    SHCNE_DRIVEADD, // event to display
                    SHCNF_PATH | SHCNF_FLUSHNOWAIT, // parameters
                    Marshal.StringToHGlobalUni(drive), // drive letter with colon e.g. "L:"
                    IntPtr.Zero);
            }
        }

        #endregion
    }
}
