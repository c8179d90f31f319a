/*
 * Decides what runs when a user session starts: an init program, the client executable, a splash
 * screen, an export command and an extra registry-configured command. Run first reads the merged
 * HKCU/HKLM registry configuration. It launches init alone for excluded users or when the
 * configuration is disabled, and starts the client asynchronously without splash when no ini file
 * can be found. Otherwise the splash, client and init start in the order that runClientExeFirst
 * selects. Existence probes go through timed helpers that wait at most five seconds each, and any
 * error while looking for ini files is treated as ini present.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.UserInit
{
    public class ShimInitManager : IShimInitManager
    {
        private readonly IClientExeCommand _clientExeCommand;
        private readonly ISplashExeCommand _splashExeCommand;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;
        private readonly ITriggerExeCommand _triggerExeCommand;
        private readonly IComputerInfo _computerInfo;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly ISecondaryPath _secondaryPath;
        private readonly IRegistryConfigurationManager _registryConfigurationManager;

        public ShimInitManager(
            IClientExeCommand clientExeCommand,
            ISplashExeCommand splashExeCommand,
            ICommandLineManager commandLineManager,
            ILogManager logManager,
            IRegistryManager registryManager,
            ITriggerExeCommand triggerExeCommand,
            IComputerInfo computerInfo,
            ICloudFileSystemReadOnly fileSystem,
            ISecondaryPath secondaryPath,
            IRegistryConfigurationManager registryConfigurationManager)
        {
            _clientExeCommand = clientExeCommand;
            _splashExeCommand = splashExeCommand;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
            _registryManager = registryManager;
            _triggerExeCommand = triggerExeCommand;
            _computerInfo = computerInfo;
            _fileSystem = fileSystem;
            _secondaryPath = secondaryPath;
            _registryConfigurationManager = registryConfigurationManager;
        }

        /// <summary>
        /// Returns 0 whenever it only launches init asynchronously (excluded user, no ini,
        /// disabled). In client-first order the client runs synchronously and the value comes from
        /// the asynchronous init launch, so it is 0. In init-first order the init result is
        /// discarded and the client's 0 or 1 is returned. A non-empty alsoInit for UserInit
        /// replaces either value with that command's exit code. The exclusion and ini checks come
        /// before the enabled check, so they apply even when the registry disables the feature.
        /// </summary>
        [Log(Args = true)]
        public virtual int Run(ShimInitType shimInitType, string optionalFileNameAndPathForCustomInit, string optionalArgsForCustomInit, bool runClientExeFirst, int delayBeforeRunningClientExeInMs, StringCollection usersExcludedFromProfileUnity, bool machineLevel = false, bool elevated = true, bool logon = true)
        {
            bool enabledFromRegistry;
            string alsoInit;
            string userInit;
            bool silent;
            
            GetRegistryData(out enabledFromRegistry, out alsoInit, out userInit, out silent);

            if (usersExcludedFromProfileUnity != null)
            {
                string currentUsername = _computerInfo.EnvironmentUserName;
                _logManager.WriteInfo("currentUsername : " + currentUsername);

                foreach (string userExcludedFromProfileUnity in usersExcludedFromProfileUnity)
                {
                    // Matching ignores case, so "DefaultUser0" in the list excludes a user named
                    // defaultuser0. An excluded user skips the export command, the splash and the
                    // client.
                    if (currentUsername.Equals(userExcludedFromProfileUnity, StringComparison.OrdinalIgnoreCase))
                    {
                        _logManager.WriteWarning("UsersExcludedFromProfileUnity user '" + userExcludedFromProfileUnity + "' matches current user, just running init");
                        return RunInit(shimInitType, optionalFileNameAndPathForCustomInit, optionalArgsForCustomInit, userInit, true);
                    }
                }
            }

            var mountPath = Environment.ExpandEnvironmentVariables($@"C:\ProfileDiskMounts\%username%\%username%");
            if (Directory.Exists(mountPath))
            {
                RunBrisatecProfileMgr();
            }
            else
            {
                _logManager.WriteDebug($"path '{mountPath}' does not exist, will not run export command / brisatec_profile_mgr");
            }

            // Even without any ini the client is still started, asynchronously and without splash,
            // so launching init is not held up waiting for it.
            if (!GetIniExists())
            {
                _logManager.WriteWarning("iniExists is false, running client async (w/o splash) and running init");
                RunClient(shimInitType, delayBeforeRunningClientExeInMs, machineLevel, elevated, logon, true, false);
                return RunInit(shimInitType, optionalFileNameAndPathForCustomInit, optionalArgsForCustomInit, userInit, true);
            }

            if (!enabledFromRegistry)
            {
                _logManager.WriteWarning("enabled false, just running init");
                return RunInit(shimInitType, optionalFileNameAndPathForCustomInit, optionalArgsForCustomInit, userInit, true);
            }

            int clientResult;
            // The splash is started before the client in both orders. In this branch, init is
            // launched asynchronously only after the client call returns.
            if (runClientExeFirst)
            {
                RunSplashAsync(shimInitType, silent);

                RunClient(shimInitType, delayBeforeRunningClientExeInMs, machineLevel, elevated, logon, false, true);

                clientResult = RunInit(shimInitType, optionalFileNameAndPathForCustomInit, optionalArgsForCustomInit, userInit, true);
            }
            else
            {
                // With async false, RunInit calls RunAndLogOutput rather than RunAsync, and its
                // result is ignored; the client's result becomes the return value.
                RunInit(shimInitType, optionalFileNameAndPathForCustomInit, optionalArgsForCustomInit, userInit, false);

                RunSplashAsync(shimInitType, silent);
                clientResult = RunClient(shimInitType, delayBeforeRunningClientExeInMs, machineLevel, elevated, logon, false, true);
            }

            // The extra command runs only for UserInit, after both launches, with empty arguments,
            // and its exit code overrides clientResult.
            if (!string.IsNullOrEmpty(alsoInit) && shimInitType == ShimInitType.UserInit)
            {
                _logManager.WriteDebug("running alsoInit");
                clientResult = _commandLineManager.RunAndLogOutput(alsoInit, "");
            }

            return clientResult;
        }

        /// <summary>
        /// Skips the splash for Unknown shim types or when either registry hive sets silent;
        /// otherwise starts it without waiting.
        /// </summary>
        [Log(Args = true)]
        protected virtual void RunSplashAsync(ShimInitType shimInitType, bool silent)
        {
            if (shimInitType == ShimInitType.Unknown)
            {
                _logManager.WriteError("shimInitType is Unknown, will not run splash exe");
                return;
            }

            if (silent)
            {
                _logManager.WriteError("silent == true, will not run splash exe");
                return;
            }

            _splashExeCommand.RunAsync();
        }

        /// <summary>
        /// The delay is applied before the Unknown check, so an Unknown type still sleeps for the
        /// configured time before returning 1. A successful client run maps to 0 and a failed one
        /// to 1. The async and splash flags are passed through to the client command.
        /// </summary>
        [Log(Args = true)]
        protected virtual int RunClient(ShimInitType shimInitType, int delayBeforeRunningClientExeInMs, bool machineLevel = false, bool elevated = true, bool logon = true, bool @async = false, bool splash = true)
        {
            if (delayBeforeRunningClientExeInMs > 0)
            {
                _logManager.WriteDebug("delayBeforeRunningClientExeInMs > 0, sleeping");
                Thread.Sleep(delayBeforeRunningClientExeInMs);
            }

            if (shimInitType == ShimInitType.Unknown)
            {
                _logManager.WriteError("shimInitType is Unknown, will not run client exe");
                return 1;
            }

            var result = _clientExeCommand.Run(logon, @async, machineLevel, null, elevated, true, true, splash);
            return result ? 0 : 1;
        }

        /// <summary>
        /// Picks the init executable by precedence: a custom path with its arguments first, then
        /// the registry userinit (for UserInit only, with no arguments), then a system executable
        /// under %systemroot%\system32. The custom path is used for every shim type, including
        /// CtxInit.
        /// </summary>
        [Log(Args = true)]
        protected virtual int RunInit(ShimInitType shimInitType, string optionalFileNameAndPathForCustomInit, string optionalArgsForCustomInit, string userInitFromReg, bool @async)
        {
            string initFileNameAndPath;
            string initArgs = "";
            if (!string.IsNullOrEmpty(optionalFileNameAndPathForCustomInit))
            {
                initFileNameAndPath = optionalFileNameAndPathForCustomInit;
                initArgs = optionalArgsForCustomInit ?? "";
                _logManager.WriteDebug("running custom userinit: " + initFileNameAndPath);
            }
            else if (!string.IsNullOrEmpty(userInitFromReg) && shimInitType == ShimInitType.UserInit)
            {
                initFileNameAndPath = userInitFromReg;
                _logManager.WriteDebug("running userinit from reg: " + initFileNameAndPath);
            }
            else
            {
                string systemInitFileName;
                // RdpInit maps to RdpInit.exe, CtxInit runs nothing and returns 0, and Unknown
                // falls back to UserInit.exe. Any other enum value throws with its name as the
                // message.
                if (shimInitType == ShimInitType.RdpInit)
                {
                    systemInitFileName = "RdpInit.exe";
                }
                else if (shimInitType == ShimInitType.CtxInit)
                {
                    _logManager.WriteDebug("shimInitType is CtxInit, nothing to run, done");
                    return 0;
                }
                else if (shimInitType == ShimInitType.UserInit)
                {
                    systemInitFileName = "UserInit.exe";
                }
                else if (shimInitType == ShimInitType.Unknown)
                {
                    _logManager.WriteError("shimInitType is Unknown, trying to run userinit, because thats better than just black screening on logon");
                    systemInitFileName = "UserInit.exe";
                }
                else
                {
                    throw new Exception(shimInitType.ToString());
                }

                var systemRoot = Environment.GetEnvironmentVariable("systemroot");
                _logManager.WriteDebug("systemRoot: " + systemRoot);
                _logManager.WriteDebug("initExe: " + systemInitFileName);

                // With systemroot C:\Windows and RdpInit this yields
                // C:\Windows\system32\RdpInit.exe.
                initFileNameAndPath = systemRoot + "\\system32\\" + systemInitFileName;
                _logManager.WriteDebug("running system userinit: " + initFileNameAndPath);
            }

            // Asynchronous launches always report 0; only the synchronous path returns the result
            // of RunAndLogOutput.
            if (@async)
            {
                _logManager.WriteInfo("running init async");
                _commandLineManager.RunAsync(initFileNameAndPath, initArgs);
                return 0;
            }

            _logManager.WriteInfo("running init can take a WHILE, we probably didnt crash, refresh your text editor in a few");
            return _commandLineManager.RunAndLogOutput(initFileNameAndPath, initArgs);
        }

        /// <summary>
        /// HKCU values win over HKLM ones whenever they are not null, so an empty HKCU string still
        /// hides the HKLM value. Silent is set when either hive sets it.
        /// </summary>
        [Log]
        protected virtual void GetRegistryData(out bool enabled, out string alsoInit, out string userInit, out bool silent)
        {
            RegistryConfiguration rc = _registryConfigurationManager.GetRegistryConfiguration();
            enabled = rc.IsEnabled();

            alsoInit = rc.HkcuAlsoInit ?? rc.HklmAlsoInit;

            userInit = rc.HkcuUserInit ?? rc.HklmUserInit;

            silent = rc.HkcuSilent || rc.HklmSilent;

            _logManager.WriteDebug($"enabled            : {enabled}");
            _logManager.WriteDebug($"alsoInit           : {alsoInit}");
            _logManager.WriteDebug($"userInit           : {userInit}");
            _logManager.WriteDebug($"silent             : {silent}");
        }

        /// <summary>
        /// Looks up the ExportCommand value under a key named after the current user's SID, in both
        /// the native path and the WOW6432Node path. The first non-null value wins, and it is
        /// launched elevated without waiting. Nothing runs when both values are missing or the
        /// chosen one is empty.
        /// </summary>
        [Log]
        protected virtual void RunBrisatecProfileMgr()
        {
            var sid = _computerInfo.Sid;

            _logManager.WriteDebug($"sid            : {sid}");

            // technically it doesnt matter if its there or not
            var exportCommand1 = _registryManager.GetValue($@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileDisk\{sid}", "ExportCommand", RegistryView.Default);
            var exportCommand2 = _registryManager.GetValue($@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileDisk\{sid}", "ExportCommand", RegistryView.Default);

            var exportCommand = exportCommand1 ?? exportCommand2;

            _logManager.WriteDebug($"exportCommand1 : {exportCommand1}");
            _logManager.WriteDebug($"exportCommand2 : {exportCommand2}");
            _logManager.WriteDebug($"exportCommand  : {exportCommand}");

            if (string.IsNullOrEmpty(exportCommand))
            {
                _logManager.WriteDebug("ExportCommand is null or empty, will not process");
                return;
            }

            // The quoted part becomes the executable and the rest becomes the arguments;
            // ParseExportCommand describes the results for input without quotes.
            ParseExportCommand(exportCommand, out string exe, out string args);

            _triggerExeCommand.RunElevatedAsync(exe, args, false);
        }

        /// <summary>
        /// Probes in this order. First, the per-user ini cache folder under ProgramData, which wins
        /// as soon as it holds any .ini file. Next, the failover ini path from the registry, which
        /// may be a file or a folder. Last, the secondary-path equivalents of that path. A matching
        /// .ini file or a folder with ini files gives true, and an existing folder without them
        /// gives false. Anything unreachable falls through to the next probe and finally to false.
        /// Any exception yields true, so a failed check does not skip the normal client run.
        /// </summary>
        [Log]
        protected virtual bool GetIniExists()
        {
            try
            {
                var cachePath = Environment.ExpandEnvironmentVariables(Path.Combine(@"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Ini", "%username%"));
                var cachePathDirectoryExists = TryDirectoryExists(cachePath);
                var cachePathDirectoryIniCount = cachePathDirectoryExists ? IniCount(cachePath) : 0;

                _logManager.WriteDebug(" cachePath                  : " + cachePath);
                _logManager.WriteDebug($" cachePathDirectoryExists   : {cachePathDirectoryExists}");
                _logManager.WriteDebug($" cachePathDirectoryIniCount : {cachePathDirectoryIniCount}");

                if (cachePathDirectoryIniCount > 0)
                {
                    return true;
                }

                RegistryConfiguration config = _registryConfigurationManager.GetRegistryConfiguration();
                var iniPath = config.GetFailoverUserIniPath(); //NOTE this  may be a file or a folder
                if (!string.IsNullOrEmpty(iniPath))
                {
                    var iniPathTranslated = Environment.ExpandEnvironmentVariables(iniPath);
                    var iniFileExists = TryFileExists(iniPathTranslated);
                    var iniDirectoryExists = TryDirectoryExists(iniPathTranslated);
                    var iniDirectoryIniCount = iniDirectoryExists ? IniCount(iniPathTranslated) : 0;

                    _logManager.WriteDebug(" config.HkcuIniPath   : " + config?.HkcuIniPath);
                    _logManager.WriteDebug(" iniPath              : " + iniPathTranslated);
                    _logManager.WriteDebug($" iniFileExists        : {iniFileExists}");
                    _logManager.WriteDebug($" iniDirectoryExists   : {iniDirectoryExists}");
                    _logManager.WriteDebug($" iniDirectoryIniCount : {iniDirectoryIniCount}");

                    // A file counts only if its name ends in .ini, ignoring case. An existing file
                    // with another extension that is not also a folder falls through to the
                    // secondary lookup.
                    if (iniFileExists && iniPathTranslated.EndsWith(".ini", StringComparison.OrdinalIgnoreCase))
                    {
                        // file
                        return true;
                    }

                    // An existing but empty folder is a definite answer and returns before the
                    // secondary lookup.
                    if (iniDirectoryExists && iniDirectoryIniCount <= 0)
                    {
                        // folder
                        return false;
                    }

                    if (iniDirectoryExists && iniDirectoryIniCount > 0)
                    {
                        // folder
                        return true;
                    }

                    // Reached only when the path is neither a usable .ini file nor an existing
                    // folder. The secondary path service supplies alternative file and folder
                    // locations for the same path, which are tested with the same rules.
                    var secondaryIniFile = _secondaryPath.GetAccessibleFile(iniPathTranslated, "iniFile");
                    var secondaryIniFolder = _secondaryPath.GetAccessibleFolder(iniPathTranslated, "iniFolder");
                    var secondaryIniFileExists = TryFileExists(secondaryIniFile);
                    var secondaryIniDirectoryExists = TryDirectoryExists(secondaryIniFolder);
                    var secondaryIniDirectoryIniCount = secondaryIniDirectoryExists ? IniCount(secondaryIniFolder) : 0;

                    _logManager.WriteDebug(" secondaryIniFile              : " + secondaryIniFile);
                    _logManager.WriteDebug(" secondaryIniFolder            : " + secondaryIniFolder);
                    _logManager.WriteDebug($" secondaryIniFileExists        : {secondaryIniFileExists}");
                    _logManager.WriteDebug($" secondaryIniDirectoryExists   : {secondaryIniDirectoryExists}");
                    _logManager.WriteDebug($" secondaryIniDirectoryIniCount : {secondaryIniDirectoryIniCount}");

                    if (secondaryIniFileExists && secondaryIniFile.EndsWith(".ini", StringComparison.OrdinalIgnoreCase))
                    {
                        // file
                        return true;
                    }

                    if (secondaryIniDirectoryExists && secondaryIniDirectoryIniCount <= 0)
                    {
                        // folder
                        return false;
                    }

                    if (secondaryIniDirectoryExists && secondaryIniDirectoryIniCount > 0)
                    {
                        // folder
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                _logManager.WriteDebug("an error occured trying to determine if ini(s) exist, will assume they do.  " + e.GetType().Name + " " + e.Message);
                return true;
            }
        }

        /// <summary>
        /// Runs the existence check on a separate task and waits at most timeoutMs. On timeout it
        /// returns false and leaves the task running. An exception thrown inside the check becomes
        /// false and is passed out through the captured variable.
        /// </summary>
        private bool TimedFileExists(string path, int timeoutMs, out bool completedOnTime, out Exception exception)
        {
            Exception ex = null;
            Task<bool> check = new Task<bool>(() =>
            {
                try
                {
                    return _fileSystem.File.Exists(path);
                }
                catch (Exception e)
                {
                    ex = e;
                    return false;
                }
            });

            check.Start();
            completedOnTime = check.Wait(timeoutMs);
            exception = ex;
            if (!completedOnTime)
            {
                return false;
            }

            return check.Result;
        }

        /// <summary>
        /// Same timed pattern as TimedFileExists, applied to directories.
        /// </summary>
        private bool TimedDirectoryExists(string path, int timeoutMs, out bool completedOnTime, out Exception exception)
        {
            Exception ex = null;
            Task<bool> check = new Task<bool>(() =>
            {
                try
                {
                    return _fileSystem.Directory.Exists(path);
                }
                catch (Exception e)
                {
                    ex = e;
                    return false;
                }
            });

            check.Start();
            completedOnTime = check.Wait(timeoutMs);
            exception = ex;
            if (!completedOnTime)
            {
                return false;
            }

            return check.Result;
        }

        /// <summary>
        /// Uses a five-second limit and discards the timing and exception outputs. Any exception
        /// from the timed call itself, such as from starting or waiting on the task, also gives
        /// false.
        /// </summary>
        private bool TryFileExists(string path)
        {
            try
            {
                return TimedFileExists(path, 5000, out bool completedOnTime, out Exception exception);
            }
            catch
            {
                return false;
            }
        }

        private bool TryDirectoryExists(string path)
        {
            try
            {
                return TimedDirectoryExists(path, 5000, out bool completedOnTime, out Exception exception);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Rechecks existence with the timed helper, so a folder that vanished or stopped answering
        /// counts as 0, then counts top-level files matching *.ini. The extra EndsWith filter keeps
        /// only names ending in .ini, ignoring case. The listing itself is not timed.
        /// </summary>
        private int IniCount(string path)
        {
            if (!TryDirectoryExists(path))
            {
                return 0;
            }

            return _fileSystem.Directory.GetFiles(path, "*.ini", SearchOption.TopDirectoryOnly).ToList().Where(x => x.EndsWith(".ini", StringComparison.OrdinalIgnoreCase)).ToList().Count;
        }

        /// <summary>
        /// Splits a command whose executable is wrapped in double quotes. Null input leaves both
        /// outputs null. Empty input, or input lacking an opening or a closing quote, leaves both
        /// empty. For "C:\t\m.exe"  -x 1 (path in quotes) it gives exe C:\t\m.exe and args "-x 1".
        /// </summary>
        internal static void ParseExportCommand(string exportCommand, out string exe, out string args)
        {
            exe = null;
            args = null;

            //this code came from brisatec_profile_mgr

            if (exportCommand == null)
            {
                return;
            }

            exe = string.Empty;
            args = string.Empty;

            if (string.IsNullOrEmpty(exportCommand))
            {
                return;
            }

            var firstQuote = exportCommand.IndexOf('"');
            if (firstQuote < 0)
            {
                return;
            }

            // The length check covers an opening quote in the last position. For abc" the quote is
            // at index 3, and length 4 is not greater than 4, so lastQuote is -1 and both outputs
            // stay empty.
            var lastQuote = exportCommand.Length > firstQuote + 1 ? exportCommand.IndexOf("\"", firstQuote + 1) : -1;
            if (lastQuote < 0)
            {
                return;
            }

            exe = exportCommand.Substring(firstQuote + 1, lastQuote - firstQuote - 1);
            args = exportCommand.Substring(lastQuote + 1).Trim();
        }
    }
}
