/*
 * Launches the ProfileUnity .NET client with a command line built from registry configuration and
 * caller flags. Run checks that the client is enabled unless the call is machine-level, has
 * BuildCommand produce the executable and arguments, creates the working directory if needed, then
 * starts the process either without waiting or waiting and logging the exit code. Elevation is
 * handed to the trigger command, which rewrites the executable and arguments after all flags are
 * added. The running checks look for the client process by name.
 */
using System;
using System.Diagnostics;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public class ClientExeCommand : IClientExeCommand
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;
        private readonly IRegistryConfigurationManager _registryConfigurationManager;
        private readonly ITriggerExeCommand _triggerExeCommand;

        public ClientExeCommand(IAppPaths appPaths, ICommandLineManager commandLineManager, ILogManager logManager, IRegistryConfigurationManager registryConfigurationManager, ITriggerExeCommand triggerExeCommand)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
            _registryConfigurationManager = registryConfigurationManager;
            _triggerExeCommand = triggerExeCommand;
        }

        [Log(Args = true)]
        public virtual bool Run(bool logon, bool async, bool machineLevel, string workingDirectory, bool elevated, bool persistIni, bool cache, bool splash, bool initialLogon, bool oneLog, string ini, string modules)
        {
            var config = _registryConfigurationManager.GetRegistryConfiguration();
            // Machine-level runs bypass the enabled check; BuildNetCommand repeats the same check
            // and signals it by returning a null executable.
            if (!machineLevel && !config.IsEnabled())
            {
                _logManager.WriteDebug("not enabled, will not run");
                return false;
            }

            string commandLineExe;
            string commandLineArgs;
            BuildCommand(config, logon, machineLevel, elevated, persistIni, cache, splash, initialLogon, oneLog, ini, modules, out commandLineExe, out commandLineArgs);

            // Null here means the build refused the command; the caller gets false just as for a
            // disabled client.
            if (commandLineExe == null)
                return false;

            var command = new Command(commandLineExe, commandLineArgs);

            if (!string.IsNullOrEmpty(workingDirectory))
            {
                command.WorkingDirectory = workingDirectory;
                // Failures to create the directory are only logged; the process is still started
                // with that working directory.
                try
                {
                    if (!string.IsNullOrEmpty(command.WorkingDirectory) && !Directory.Exists(command.WorkingDirectory))
                    {
                        Directory.CreateDirectory(command.WorkingDirectory);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    _logManager.WriteDebug($"workingDirectory does not exist, and UnauthorizedAccessException was thrown when attempting to create the directory. Inner Exception: {ex.InnerException}");
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug($"Error while verifying workingDirectory. Inner Exception: {ex.InnerException}");
                }
            }

            // A true result means the process was started; the exit code of a synchronous run is
            // only logged and never changes the return value.
            if (async)
            {
                _commandLineManager.RunAsync(command);
            }
            else
            {
                var exitCode = _commandLineManager.Run(command);
                _logManager.WriteDebug($"exitcode : {exitCode}");
            }
            return true;
        }

        /// <summary>
        /// Outputs a null executable and null arguments when the client is disabled and the call is
        /// not machine-level; otherwise both are set.
        /// </summary>
        public void BuildCommand(RegistryConfiguration config, bool logon, bool machineLevel, bool elevated, bool persistIni, bool cache, bool splash, bool initialLogon, bool oneLog, string ini, string modules, out string commandLineExe, out string commandLineArgs)
        {
            BuildNetCommand(config, logon, machineLevel, elevated, cache, splash, initialLogon, oneLog, ini, modules, out commandLineExe, out commandLineArgs);
        }

        public void BuildNetCommand(RegistryConfiguration config, bool logon, bool machineLevel, bool elevated, bool cache, bool splash, bool initialLogon, bool oneLog, string ini, string modules, out string commandLineExe, out string commandLineArgs)
        {
            _logManager.WriteDebug("Start BuildNetCommand");
            if (!machineLevel && !config.IsEnabled())
            {
                commandLineExe = null;
                commandLineArgs = null;
                _logManager.WriteError("not enabled, will not build command");
                return;
            }

            // Machine-level runs read the HKLM INI path, others the failover user path; a non-null
            // ini argument overrides either.
            var iniPath = machineLevel ? config.HklmIniPath : config.GetFailoverUserIniPath();

            iniPath = ini ?? iniPath;
            iniPath = iniPath?.Replace("/", "\\");

            // Only one trailing backslash is removed; inside the quoted /Ini value it would escape
            // the closing quote under standard Windows argument parsing. Example: ini
            // "//srv/share/" becomes "\\srv\share\" and then "\\srv\share".
            if (iniPath?.EndsWith("\\") == true)
            {
                iniPath = iniPath.Substring(0, iniPath.Length - 1);
            }

            commandLineExe = _appPaths.ProfileUnityNetClientExe;
            // A null path yields an empty quoted value. Example: logon false, modules "A" and
            // cache true give /Mode Logoff /Ini "\\srv\share" /Module A /Cache; modules are
            // appended unquoted.
            commandLineArgs = "/Ini \"" + iniPath + "\"";
            if (!logon)
                commandLineArgs = "/Mode Logoff " + commandLineArgs;
            if (!string.IsNullOrEmpty(modules))
                commandLineArgs = commandLineArgs + " /Module " + modules;
            if (cache)
                commandLineArgs = commandLineArgs + " /Cache";
            if (splash)
                commandLineArgs = commandLineArgs + " /Splash";
            if (initialLogon)
                commandLineArgs = commandLineArgs + " /InitialLogon";
            if (oneLog)
                commandLineArgs = commandLineArgs + " /OneLog";
            // Either hive's silent flag turns silent mode on.
            if (config.HklmSilent || config.HkcuSilent)
            {
                commandLineArgs = commandLineArgs + " /Silent";
            }

            // Runs last so the trigger receives the complete client command with every flag
            // already added.
            if (elevated)
                _triggerExeCommand.BuildElevateCommand(ref commandLineExe, ref commandLineArgs);
        }

        public bool IsNetRunning()
        {
            // The name is given without ".exe"; any process with this name on the local machine
            // counts, whichever user started it.
            var processes = Process.GetProcessesByName("BrisaTec.ProfileUnity.Client");
            return processes.Length != 0;
        }

        public bool IsRunning()
        {
            // Only the .NET client process is checked.
            return IsNetRunning();
        }
    }
}
