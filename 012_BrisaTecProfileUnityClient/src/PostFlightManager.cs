/*
 * Queues modules for a later postflight run and, on Write, turns each group of them into either a
 * registry command for a later run or an immediate background launch. Add puts entries into a
 * static list shared by every instance, guarded by Locker, and skips them when the current run is
 * already a postflight run. Initialize must run before Write, because Write rebuilds the new
 * argument list from the argument array Initialize stored. RunOnce groups, and Early groups when
 * PostflightEarlyViaKix is set, write an AES-encrypted argument file into the cache path and store
 * a command line that points at it in the registry. Other Early groups start the entry executable
 * at once with the arguments on its command line.
 */
using LW.Public.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Reflection;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client
{
    internal class PostFlightManager : IPostFlightManager
    {
        #region fields

        private readonly        IAssemblyLocationProvider _assemblyLocationProvider;
        private readonly        IGuidProvider             _guidProvider;
        private readonly        ILogManager               _logManager;
        /// <summary>
        /// Static, so every instance adds to and reads the same queue; Add and Reset lock Locker
        /// around their changes.
        /// </summary>
        private static readonly List<PostFlightData>      PostFlightDatas = new List<PostFlightData>();
        private readonly        IRegistryManager          _registryManager;
        private static readonly object                    Locker          = new object();
        private readonly        ISettingsManager          _settingsManager;
        private readonly        ITriggerExeCommand        _triggerExeCommand;

        #endregion

        #region constants

        /// <summary>
        /// Windows runs each value under this key once, at the user's next logon, and then deletes
        /// it.
        /// </summary>
        internal const string RunOnceKeyName = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\RunOnce";
        internal const string EarlyKeyName   = @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity";
        /// <summary>
        /// A fixed value name, so each Early write under EarlyKeyName replaces the value from the
        /// previous write instead of adding a second one.
        /// </summary>
        internal const string EarlyKeyValueName = "RunOnce";

        #endregion

        #region properties

        private string PostflightDir => Environment.ExpandEnvironmentVariables(@"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Postflight");

        #endregion

        #region constructor

        private readonly ICommandLineManager _commandLineManager;

        private readonly IRunOnceExe _runOnceExe;
        
        // ReSharper disable once TooManyDependencies
        public PostFlightManager(ILogManager               logManager,
                                 IRegistryManager          registryManager,
                                 ISettingsManager          settingsManager,
                                 IAssemblyLocationProvider assemblyLocationProvider,
                                 ITriggerExeCommand        triggerExeCommand, 
                                 IGuidProvider             guidProvider, 
                                 ICommandLineManager       commandLineManager, 
                                 IRunOnceExe               runOnceExe)
        {
            _logManager               = logManager;
            _registryManager          = registryManager;
            _settingsManager          = settingsManager;
            _assemblyLocationProvider = assemblyLocationProvider;
            _triggerExeCommand        = triggerExeCommand;
            _guidProvider             = guidProvider;
            _commandLineManager       = commandLineManager;
            _runOnceExe               = runOnceExe;
        }

        #endregion

        #region IPostFlightManager methods

        [Log]
        public virtual void Initialize(string[] args)
        {
            // The ReadOnlyCollection constructor throws ArgumentNullException on a null array. The
            // wrapper is stored in a static field, so the last Initialize call on any instance
            // decides the arguments that Write uses.
            _args = new ReadOnlyCollection<string>(args);
        }

        private static ReadOnlyCollection<string> _args;

        public virtual void Add(Model.Module module, PostFlightTiming timing, bool elevate = true, string ini = null, string mode = null)
        {
            // Nothing is queued while IsPostflight is set, so a postflight run never schedules
            // another postflight run. Elevate defaults to true, and ini and mode default to null.
            if(!_settingsManager.IsPostflight) lock (Locker) { PostFlightDatas.Add(new PostFlightData { Module = module, PostFlightTiming = timing, Elevate = elevate, Ini = ini, Mode = mode }); }
        }

        public void Reset()
        {
            lock (Locker) { PostFlightDatas.Clear(); }
        }

        /// <summary>
        /// One queued request. Every field except Module is part of the grouping key in Write.
        /// </summary>
        internal class PostFlightData
        {
            public Model.Module           Module           { get; set; }
            public PostFlightTiming PostFlightTiming { get; set; }
            public bool             Elevate          { get; set; }
            public string           Ini              { get; set; }
            public string           Mode             { get; set; }
        }

        /// <summary>
        ///   Writes RunOnce entries for all queued modules.
        /// </summary>
        [Log]
        public virtual void Write()
        {
            // The anonymous-type key compares all four properties by value. Entries that differ
            // only in Module therefore share a group. For example, modules A and B both queued as
            // RunOnce, elevated, with the same ini and a null mode, give one group and so one
            // registry value.
            var dicts = PostFlightDatas.GroupBy(x => new
                                                {
                                                    Timing = x.PostFlightTiming,
                                                    x.Elevate,
                                                    x.Ini,
                                                    x.Mode,
                                                })
                                       .ToDictionary(key => key.Key,
                                                     value => value.ToList());

            //  write RunOnce keys for each group of senders state data
            foreach (var dict in dicts)
            {
                var key       = dict.Key;
                // Distinct drops a module that was queued twice with the same settings, so it
                // appears only once in the arguments.
                var modules   = dict.Value.Select(x => x.Module).Distinct().ToList();

                if (key.Timing == PostFlightTiming.RunOnce)
                {
                    // A null value name makes WriteCommandToRegistry generate a fresh value name,
                    // so each RunOnce group gets its own entry. The description text is used only
                    // in the log.
                    Write(modules, _args, RunOnceKeyName, null, key.Elevate, $"{key.Timing} {(key.Elevate ? "elevated" : "deelevated")}", key.Ini, key.Mode);
                }
                else if (key.Timing == PostFlightTiming.Early)
                {
                    if (!_settingsManager.PostflightEarlyViaKix)
                    {
                        // Early groups without the Kix setting start at once in the background,
                        // and nothing is written to the registry.
                        RunAsync(modules, _args, key.Elevate, key.Ini, key.Mode);
                       
                    }
                    else
                    {
                        Write(modules, _args, EarlyKeyName, EarlyKeyValueName, key.Elevate,  $"prou {key.Timing} runonce {(key.Elevate ? "elevated" : "deelevated")}", key.Ini, key.Mode);
                    }
                }
                else
                {
                    // Any other timing throws here, and the groups after it in the loop are not
                    // written.
                    throw new ArgumentNullException($"unexpected key.Timing '{key.Timing}'");
                }
            }
        }

        #endregion

        private void Write(List<Model.Module> modules, ReadOnlyCollection<string> initialProcessArgs, string key, string valueName, bool elevated, string description, string ini, string mode)
        {
            // An empty list returns before any argument file or registry value is created.
            if(modules.Count == 0)
            {
                _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} {description} {nameof(modules)}.Count == 0, nothing to add, done.");
                return;
            }
            
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} {description} modules:");
            foreach (var module in modules)
            {
                _logManager.WriteDebug($"   {module.ToString()}");
            }
            
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} key         : {key}");
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} valueName   : {valueName}");
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} elevated    : {elevated}");
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} description : {description}");
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} ini         : {ini}");
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} mode        : {mode}");
             
            var argFile = GenerateArgFilePath();
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(Write)} argFile  : {argFile}");
            
            // The arguments go into a file rather than onto the stored command line; the command
            // line carries only the file path that Build turns into exe and args.
            var newArgs = GenearateArgFileContents(initialProcessArgs, ini, modules, mode);
            
            WriteArgFile(argFile, newArgs);

            _runOnceExe.Build(argFile, elevated, out var exe, out var args);
            
            // The executable path is quoted so that a path with spaces stays one token.
            var newCommandLine = $"\"{exe}\" {args}";
            
            WriteCommandToRegistry(newCommandLine, key, valueName);
        }

        /// <summary>
        /// Unlike Write, this path writes no argument file: the arguments are joined with single
        /// spaces and passed directly on the new process's command line.
        /// </summary>
        private void RunAsync(List<Model.Module> runOnceModules, ReadOnlyCollection<string> initialProcessArgs, bool elevate, string ini, string mode)
        {
            if(runOnceModules.Count == 0)
            {
                _logManager.WriteDebug("runOnceModules.Count == 0, nothing to add, done.");
                return;
            }

            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(RunAsync)} modules:");
            foreach (var module in runOnceModules)
            {
                _logManager.WriteDebug($"   {module.ToString()}");
            }

            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(RunAsync)} elevate : {elevate}");
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(RunAsync)} ini     : {ini}");
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(RunAsync)} mode    : {mode}");

            var clientArgs = GenearateArgFileContents(initialProcessArgs, ini, runOnceModules, mode);

            // Only the ini value carries its own quotes (added in GenearateArgFileContents); the
            // other arguments are joined as they are.
            var argsString = string.Join(" ", clientArgs);
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(RunAsync)} clientArgs : {argsString}");

            GenerateCommandLine(argsString, elevate, out var exe, out var args);
            _commandLineManager.RunAsync(exe, args);
        }

        private string GenerateArgFilePath()
        {
            // The argument files live in the directory that ConfigManager.CachePath returns, not
            // in PostflightDir.
            var path = ConfigManager.CachePath();

            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(GenerateArgFilePath)} path : {path}");

            string argFilePath;

            do
            {
                // The first five characters of a GUID in its default format are hex digits, for
                // example "3f2a9" from "3f2a9c1e-…", which gives 16^5 = 1,048,576 possible names.
                // The loop draws again until no file of that name exists.
                var guid = _guidProvider.NewGuid.ToString().Substring(0, 5);

                argFilePath = Path.Combine(path, $"{guid}.arg");
            }
            while(File.Exists(argFilePath));

            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(GenerateArgFilePath)} argFile : {argFilePath}");

            return argFilePath;
        }

        /// <summary>
        /// Builds the argument list for the postflight run. /Module, /Mode, /Ini and /ArgFile are
        /// removed together with the value that follows each one. /Cache, /Splash and /InitialLogon
        /// are removed on their own. All other arguments are kept in order. The comparisons are
        /// ordinal and case-sensitive. Example: "/Cache /Module A /Foo x" keeps only "/Foo x", and
        /// then "/Mode Postflight /Module …" and "/Ini …" are appended.
        /// </summary>
        private static IEnumerable<string> GenearateArgFileContents(IEnumerable<string>     args,
                                                                    string                  ini,
                                                                    IEnumerable<Model.Module> modules, string mode)
        {
            var newArgs = new List<string>();

            // add clients initial command line arguments except module indicator
            string last = null;

            foreach(var arg in args)
            {
                if(arg          != "/Module" &&
                   last         != "/Module" &&
                   arg          != "/Mode" &&
                   last                     != "/Mode" &&
                   arg          != "/Ini" &&
                   last         != "/Ini" &&
                   arg          != "/Cache" &&
                   arg          != "/Splash" &&
                   arg          != "/InitialLogon" &&
                   arg          != "/ArgFile" &&
                   last         != "/ArgFile")
                    newArgs.Add(arg);
                // Tracking the previous argument is what removes the value after a removed switch,
                // for example the "A" after "/Module".
                last = arg;
            }

            newArgs.Add("/Mode");
            // A null mode falls back to "Postflight".
            newArgs.Add(mode ?? "Postflight");

            // add runOnce modules
            var modulesArray = modules.Select(x => x.ToString()).Distinct().ToArray();
            newArgs.Add("/Module");
            // Module names are joined with commas and no spaces, and duplicates are removed by
            // their ToString text. For example, A and B give "A,B".
            newArgs.Add(string.Join(",", modulesArray));

            // add ini file
            ini = ini?.Replace("/", @"\");

            newArgs.Add("/Ini");
            // Forward slashes in the ini path have already become backslashes. The value is
            // wrapped in quotes, so a null ini gives an empty quoted string.
            newArgs.Add("\"" + ini + "\"");

            return newArgs;
        }

        [Log(Args = true)]
        protected virtual void WriteArgFile(string argFile, IEnumerable<string> newArgs)
        {
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(WriteArgFile)} argFile : {argFile}");

            var sb = new StringBuilder();

            // One argument a line, CRLF as Program.LoadArgsFromArgFile splits them on every platform.
            foreach(string arg in newArgs)
                sb.Append(arg).Append("\r\n");

            var argFileContent = sb.ToString();

            var argFileDir = Path.GetDirectoryName(argFile);

            // The cache directory is created on first use, so the write below does not fail
            // because the folder is missing.
            if(!Directory.Exists(argFileDir))
            {
                _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(WriteArgFile)} creating dir : {argFileDir}");

                Directory.CreateDirectory(argFileDir);
            }

            // The plain arguments appear in the debug log; only the encrypted text produced next
            // is written to the file.
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(WriteArgFile)} writing argFileContent : {argFileContent}");

            argFileContent = argFileContent.AesEncrypt();

            File.WriteAllText(argFile, argFileContent);
        }

        private void GenerateCommandLine(string clientArgs, bool elevate, out string exe, out string args)
        {
            // The entry assembly's location and the joined arguments are passed by ref, and the
            // elevate or de-elevate builder may replace both with a wrapper command.
            exe  = _assemblyLocationProvider.EntryLocation;
            args = clientArgs;

            if(elevate) _triggerExeCommand.BuildElevateCommand(ref exe, ref args, false, default);
            else _triggerExeCommand.BuildDeelevateCommand(ref exe, ref args, false, default);
        }

        private void WriteCommandToRegistry(string runOnceCommandLine, string key, string valueName)
        {
            // A null or empty value name becomes a name containing a new GUID, so separate RunOnce
            // groups never overwrite each other's value.
            var runOnceValueName = string.IsNullOrEmpty(valueName) ? $"Profile Unity .Net Client PostFlight {_guidProvider.NewGuid.ToString()}" : valueName;
            
            _logManager.WriteDebug($"{nameof(PostFlightManager)}.{nameof(WriteCommandToRegistry)}");
            _logManager.WriteDebug($"   key                : {key}");
            _logManager.WriteDebug($"   valueName          : {valueName}");
            _logManager.WriteDebug($"   runOnceValueName   : {runOnceValueName}");
            _logManager.WriteDebug($"   runOnceCommandLine : {runOnceCommandLine}");

            _registryManager.SetValue(key, runOnceValueName, runOnceCommandLine, RegistryValueKind.String, RegistryView.Default);

            // The value is read back and compared as an object. A mismatch is only logged as an
            // error; nothing is thrown and nothing is retried.
            if(Equals(_registryManager.GetValue(key, runOnceValueName, RegistryView.Default), runOnceCommandLine))
                _logManager.WriteDebug(
                                       $"{nameof(PostFlightManager)}.{nameof(WriteCommandToRegistry)} Verified PostFlight RunOnce value matches.");
            else
                _logManager.WriteError(
                                       $"{nameof(PostFlightManager)}.{nameof(WriteCommandToRegistry)} PostFlight RunOnce value does not match!!!");
        }
    }
}
