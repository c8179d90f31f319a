/*
 * Starts the .NET client executable as a separate process to run the requested modules against an
 * ini file. Logon reads the mode from settings, clears only the portability-autodetect bit, and
 * builds a command line with per-module logging and the async-module flag. The
 * LayeredAppAsyncExecution setting then picks between RunAsync and Run at normal priority with a
 * splash flag added.
 */
using System;
using System.Diagnostics;
using System.Reflection;

using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Properties;

namespace BrisaTec.ProfileUnity.Client
{
    class AsyncModuleManager : IAsyncModuleManager
    {
        readonly ILogManager _logManager;
        readonly ISettingsManager _settingsManager;
        readonly ICommandLineManager _commandLineManager;
        readonly IAppPaths _appPaths;

        public AsyncModuleManager(
            ILogManager logManager,
            ISettingsManager settingsManager,
            ICommandLineManager commandLineManager,
            IAppPaths appPaths)
        {
            _logManager = logManager;
            _settingsManager = settingsManager;
            _commandLineManager = commandLineManager;
            _appPaths = appPaths;
        }

        string PostflightDir { get => Environment.ExpandEnvironmentVariables(@"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Postflight"); }

        [Log(Args = true)]
        public virtual void Logon(string iniFileNameAndPath, string iniName, string modulesToRun)
        {
            _logManager.WriteDebug("AsyncModuleManager.Logon");
            _logManager.WriteDebug("iniFileNameAndPath       : " + iniFileNameAndPath);
            _logManager.WriteDebug("iniName                  : " + iniName);
            _logManager.WriteDebug("modulesToRun             : " + modulesToRun);
            _logManager.WriteDebug($"LayeredAppAsyncExecution : {_settingsManager.LayeredAppAsyncExecution}");

            ConfigurationMode mode = _settingsManager.Mode;
            // Only the AutodetectPortability bit is cleared and every other flag passes through.
            // When the value formats as several names such as 'A, B', removing the spaces gives
            // 'A,B', so /Mode receives one unbroken token.
            ConfigurationMode newMode = mode & ~ConfigurationMode.AutodetectPortability;
            string newModeAsString = newMode.ToString().Replace(" ", "");

            _logManager.WriteDebug($" mode            : {mode}");
            _logManager.WriteDebug($" newMode         : {newMode}");
            _logManager.WriteDebug(" newModeAsString : " + newModeAsString);

            string exe = _appPaths.ProfileUnityNetClientExe;
            // The ini path is quoted so spaces in it survive. modulesToRun is inserted unquoted,
            // so it must hold no spaces to stay a single /Module value.
            string args =
                "/LogPerModule True" +
                " /Mode " + newModeAsString +
                " /Module " + modulesToRun +
                " /AsyncModule True" +
                " /Ini \"" + iniFileNameAndPath + "\"";

            _logManager.WriteDebug("exe  : " + exe);
            _logManager.WriteDebug("args : " + args);

            if (_settingsManager.LayeredAppAsyncExecution)
            {
                _commandLineManager.RunAsync(exe, args);
            }
            else
            {
                // /Splash is added only on this branch; the asynchronous launch never gets it.
                args += " /Splash";
                _commandLineManager.Run(exe, args, ProcessPriorityClass.Normal);
            }
        }
    }
}
