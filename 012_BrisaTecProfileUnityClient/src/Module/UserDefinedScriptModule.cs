/*
 * Runs user-defined scripts at one of four session stages: pre-logon, post-logon, pre-logoff and
 * post-logoff. Each stage entry point first checks that some script for that stage passes its
 * filter, then runs each matching script under the module error handler. For each script the
 * filter is checked again, and cloud and UNC paths are copied to a local cache and waited on. A
 * cmd.exe, powershell.exe or cscript.exe command line is then chosen by script type and run with
 * its output logged. CacheLogoffScripts copies remote logoff-stage scripts into the same cache
 * ahead of time.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Module.FlexAppOnes;
using BrisaTec.Sys.Io.Cloud.Cloud;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    ///     UserDefinedScriptModule
    /// </summary>
    internal class UserDefinedScriptModule : IUserDefinedScriptModule
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IFileCache _fileCache;
        /// <summary>
        /// Used only for its cloud-path test; the existence check in Process goes through
        /// System.IO.File directly.
        /// </summary>
        private readonly ICloudFileSystem _fileSystem;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="logManager"></param>
        /// <param name="commandLineManager"></param>
        /// <param name="filterModule"></param>
        /// <param name="moduleErrorHandler"></param>
        /// <param name="fileCache"></param>
        /// <param name="fileSystem"></param>
        public UserDefinedScriptModule(
            ILogManager logManager,
            ICommandLineManager commandLineManager,
            IFilterModule filterModule,
            IModuleErrorHandler moduleErrorHandler,
            IFileCache fileCache,
            ICloudFileSystem fileSystem)
        {
            _logManager = logManager;
            _commandLineManager = commandLineManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _fileCache = fileCache;
            _fileSystem = fileSystem;
        }

        /// <summary>
        ///     UserDefinedScript PreLogon
        /// </summary>
        /// <param name="userDefinedScripts"></param>
        public virtual void PreLogon(IList<UserDefinedScript> userDefinedScripts)
        {
            // The four stage methods differ only in this value.
            UserDefinedScriptExecuteDuringType during = UserDefinedScriptExecuteDuringType.PreLogon;
            if (ShouldBePerformed(userDefinedScripts, during))
            {
                Process(userDefinedScripts, during);
            }
        }

        /// <summary>
        ///     UserDefinedScript PostLogon
        /// </summary>
        /// <param name="userDefinedScripts"></param>
        public virtual void PostLogon(IList<UserDefinedScript> userDefinedScripts)
        {
            UserDefinedScriptExecuteDuringType during = UserDefinedScriptExecuteDuringType.PostLogon;
            if (ShouldBePerformed(userDefinedScripts, during))
            {
                Process(userDefinedScripts, during);
            }
        }

        /// <summary>
        ///     UserDefinedScript PreLogoff
        /// </summary>
        /// <param name="userDefinedScripts"></param>
        public virtual void PreLogoff(IList<UserDefinedScript> userDefinedScripts)
        {
            UserDefinedScriptExecuteDuringType during = UserDefinedScriptExecuteDuringType.PreLogoff;
            if (ShouldBePerformed(userDefinedScripts, during))
            {
                Process(userDefinedScripts, during);
            }
        }

        /// <summary>
        ///     UserDefinedScript PostLogoff
        /// </summary>
        /// <param name="userDefinedScripts"></param>
        public virtual void PostLogoff(IList<UserDefinedScript> userDefinedScripts)
        {
            UserDefinedScriptExecuteDuringType during = UserDefinedScriptExecuteDuringType.PostLogoff;
            if (ShouldBePerformed(userDefinedScripts, during))
            {
                Process(userDefinedScripts, during);
            }
        }

        /// <summary>
        ///     CacheLogoffScripts
        /// </summary>
        /// <param name="userDefinedScripts"></param>
        public virtual void CacheLogoffScripts(IList<UserDefinedScript> userDefinedScripts)
        {
            // Returns early when no script targets a logoff stage; unlike the stage methods, it
            // does not consult filters.
            if (!userDefinedScripts.Any(x => x.During == UserDefinedScriptExecuteDuringType.PreLogoff || x.During == UserDefinedScriptExecuteDuringType.PostLogoff))
            {
                return;
            }

            CacheLogoffScriptsInternal(userDefinedScripts);
        }

        private bool ShouldBePerformed(
            IEnumerable<UserDefinedScript> userDefinedScripts,
            UserDefinedScriptExecuteDuringType during)
        {
            // The filter is evaluated before the stage test, so filters of scripts for other
            // stages also run until a match is found.
            return userDefinedScripts.Any(x => 
                _filterModule.Process(x.Filter) &&
                x.During == during);
        }
        /// <summary>
        ///     Process
        /// </summary>
        /// <param name="userDefinedScripts"></param>
        /// <param name="during"></param>
        [Log(Level = MessageLevel.Debug)]
        protected virtual void Process(IList<UserDefinedScript> userDefinedScripts, UserDefinedScriptExecuteDuringType during)
        {
            // ToList snapshots the scripts for this stage before any of them runs; each script is
            // wrapped separately in the module error handler.
            foreach (UserDefinedScript script in userDefinedScripts.Where(x => x.During == during).ToList())
            {
                _moduleErrorHandler.Handle(Model.Module.UserDefinedScripts, () => { Process(script); });
            }
        }

        /// <summary>
        ///     Process
        /// </summary>
        /// <param name="userDefinedScript"></param>
        [Log(Args = true)]
        protected virtual void Process(UserDefinedScript userDefinedScript)
        {
            // The stage method only proved that some script passes; this checks the filter of this
            // script.
            if (!_filterModule.Process(userDefinedScript.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // When cache ends up false the file is copied through the file cache; when it is true
            // the path is used as given.
            bool cache = false;
            // Example: a cloud path or \\host\share\a.bat is copied locally, while
            // C:\Scripts\a.ps1 or a relative name is used directly.
            if (_fileSystem.Path.IsCloud(userDefinedScript.File))
            {
                _logManager.WriteDebug("file is cloud, will cache");
                cache = false;
            }
            else if (userDefinedScript.File?.StartsWith("\\\\") ?? false)
            {
                // UNC path
                _logManager.WriteDebug("file starts with \\\\, will cache");
                cache = false;
            }
            else if (userDefinedScript.File?.Length > 1 && Char.IsLetter(userDefinedScript.File[0]) && userDefinedScript.File[1] == ':')
            {
                _logManager.WriteDebug("file is [letter]:, will not cache");
                cache = true;
            }
            else
            {
                _logManager.WriteDebug("file something else, will not cache");
                cache = true;
            }

            string file = null;
            if (cache)
            {
                file = userDefinedScript.File;
            }
            else
            {
                try
                {
                    _logManager.WriteDebug("attempting to cache file '" + userDefinedScript.File + "'");
                    // The cache root is expanded on every call; for example, with a system drive
                    // of C: it expands to "C:\ProgramData\Renvetor\ProfileUnity\Cache\UDS".
                    file = _fileCache.Cache(userDefinedScript.File, System.Environment.ExpandEnvironmentVariables("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\UDS"), cache, out Task backgroundTask);
                    // Waiting on the copy task ensures the cached copy is complete before the
                    // script runs; a failure raised by the wait is caught below like a failed
                    // cache call.
                    backgroundTask?.Wait();
                }
                catch (Exception e)
                {
                    // A caching failure is only logged, and the script then runs from its original
                    // location.
                    _logManager.WriteWarning("unable to cache file " + e.GetType().Name + " " + e.Message);
                }
                // A null or empty result from the cache falls back to the original path.
                if (String.IsNullOrEmpty(file))
                {
                    file = userDefinedScript.File;
                }
            }
            _logManager.WriteDebug("file : " + file);

            // Command entries skip the existence check, so their File value reaches cmd.exe /C
            // even when no file of that name exists.
            if (!File.Exists(file) && (userDefinedScript.Type != UserDefinedScriptType.Command))
            {
                _logManager.WriteDebug("file does not exist, will not process");
                return;
            }

            string fileName = null;
            string arguments = null;
            // The path is wrapped in double quotes so spaces survive; for example, C:\My
            // Scripts\a.bat becomes the cmd.exe arguments /C "C:\My Scripts\a.bat".
            switch (userDefinedScript.Type)
            {
                case UserDefinedScriptType.KixtartFile:
                    {
                        _logManager.WriteWarning("UserDefinedScriptModule no longer supports script type KixtartFile, will not run.");
                        break;
                    }
                case UserDefinedScriptType.BatchFile:
                    {
                        fileName = "cmd.exe";
                        arguments = "/C \"" + file + "\"";
                        break;
                    }
                case UserDefinedScriptType.Command:
                    {
                        fileName = "cmd.exe";
                        arguments = "/C \"" + file + "\"";
                        break;
                    }
                case UserDefinedScriptType.PowerShell:
                    {
                        fileName = "powershell.exe";
                        // Bypasses the execution policy and runs hidden and non-interactive
                        // without loading the user profile, so the script neither prompts nor
                        // picks up profile settings.
                        arguments = "-executionpolicy bypass -windowstyle hidden -noninteractive -nologo -NoProfile -File \"" + file + "\"";
                        break;
                    }
                case UserDefinedScriptType.WshFile:
                    {
                        fileName = "cscript.exe";
                        // //B runs cscript in batch mode, which suppresses the display of script
                        // errors and prompts.
                        arguments = "//B \"" + file + "\"";
                        break;
                    }
                default:
                    {
                        // An unknown type throws before anything runs, and the error handler
                        // around this call receives the exception.
                        throw new Exception($"unexpected UserDefinedScriptType {userDefinedScript.Type}");
                    }
            }

            _commandLineManager.RunAndLogOutput(fileName, arguments);
        }
        /// <summary>
        /// Copies remote logoff-stage scripts into the script cache without checking filters; local
        /// and relative paths are skipped. The returned local path is only logged, and Process asks
        /// the cache for the same file again when the script runs. Each failure is logged and the
        /// loop moves on.
        /// </summary>
        [Log(Args = true)]
        public virtual void CacheLogoffScriptsInternal(IList<UserDefinedScript> userDefinedScripts)
        {
            foreach (UserDefinedScript userDefinedScript in userDefinedScripts)
            {
                if (userDefinedScript.During == UserDefinedScriptExecuteDuringType.PreLogoff || userDefinedScript.During == UserDefinedScriptExecuteDuringType.PostLogoff)
                {
                    _logManager.WriteDebug("userDefinedScript.File : " + userDefinedScript.File);
                    

                    // Uses the same path classification as Process, so a script cached here is the
                    // same one Process later requests from the cache.
                    bool cache = false;
                    if (_fileSystem.Path.IsCloud(userDefinedScript.File))
                    {
                        _logManager.WriteDebug("file is cloud, will cache");
                        cache = false;
                    }
                    else if (userDefinedScript.File?.StartsWith("\\\\") ?? false)
                    {
                        // UNC path
                        _logManager.WriteDebug("file starts with \\\\, will cache");
                        cache = false;
                    }
                    else if (userDefinedScript.File?.Length > 1 && Char.IsLetter(userDefinedScript.File[0]) && userDefinedScript.File[1] == ':')
                    {
                        _logManager.WriteDebug("file is [letter]:, will not cache");
                        cache = true;
                    }
                    else
                    {
                        _logManager.WriteDebug("file something else, will not cache");
                        cache = true;
                    }

                    if (!cache)
                    {
                        // UNC or Cloud file
                        try
                        {
                            _logManager.WriteDebug("attempting to cache file '" + userDefinedScript.File + "'");
                            // Passes false and the same expanded cache root as Process does for
                            // remote files.
                            string file = _fileCache.Cache(userDefinedScript.File, System.Environment.ExpandEnvironmentVariables("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\UDS"), false, out Task backgroundTask);
                            // Blocks until each copy finishes, so scripts are copied one after
                            // another.
                            backgroundTask?.Wait();
                            _logManager.WriteDebug("file : " + file);
                        }
                        catch (Exception e)
                        {
                            _logManager.WriteWarning("unable to cache file '" + userDefinedScript.File + "', " + e.GetType().Name + " " + e.Message);
                        }
                    }
                }
            }
        }
    }
}
