/*
 * Turns configured trigger points into command-line jobs. At logon the jobs are saved as an XML
 * file for the command service, and at logoff some of them are run at once. Logon and Logoff each
 * run their work inside the module error handler. At logon, trigger points whose filters pass
 * become ClientArgs. PostLogin entries go to the post-flight manager, and the rest are grouped
 * into CommandLineJob entries serialized under CmdServiceDataPath. At logoff, the user's job files
 * are deleted, except the virtual-disk one, and then jobs for a few application modules are
 * rebuilt in logoff mode and run through the command line manager. BuildFlags builds the client
 * argument string for both paths, and GetModuleFlag maps trigger module types to client module
 * flags.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.CmdService;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Xml;
using BrisaTec.ProfileUnity.Client.Module.ThinApp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    /// TriggerPointsModule
    /// </summary>
    internal class TriggerPointsModule : ITriggerPointsModule
    {
        #region Fields

        /// <summary>
        /// Supplies the trigger and network client executable paths and the CmdServiceDataPath
        /// folder, which logon writes job files to and logoff cleans up.
        /// </summary>
        private readonly IAppPaths _appPaths;
        /// <summary>
        /// Supplies the user name, domain, SID and temp folder that go into job records, file names
        /// and the client log path.
        /// </summary>
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly IThinAppModule _thinAppModule;
        private readonly IGuidProvider _guidProvider;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IProuNetClientService _prouNetClientService;
        private readonly IRegistryManager _registryManager;
        private readonly ICloudFileSystemReadOnly _fileSystem;

        /// <summary>
        /// Receives PostLogin trigger points as run-once entries instead of having them written to
        /// the job file.
        /// </summary>
        private readonly IPostFlightManager _postFlightManager;

        /// <summary>
        /// Runs the logoff command lines directly, since logoff does not go through the saved job
        /// file.
        /// </summary>
        private readonly ICommandLineManager _commandLineManager;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logManager"></param>
        /// <param name="computerInfo"></param>
        /// <param name="filterModule"></param>
        /// <param name="appPaths"></param>
        /// <param name="moduleErrorHandler"></param>
        /// <param name="registryManager"></param>
        /// <param name="guidProvider"></param>
        /// <param name="prouNetClientService"></param>
        /// <param name="fileSystem"></param>
        /// <param name="postFlightManager"></param>
        /// <param name="commandLineManager"></param>
        public TriggerPointsModule(
            ILogManager logManager,
            IComputerInfo computerInfo,
            IFilterModule filterModule,
            IAppPaths appPaths,
            IModuleErrorHandler moduleErrorHandler,
            IRegistryManager registryManager,
            IGuidProvider guidProvider,
            IProuNetClientService prouNetClientService,
            ICloudFileSystemReadOnly fileSystem,
            IPostFlightManager postFlightManager,
            ICommandLineManager commandLineManager)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _computerInfo = computerInfo;
            _appPaths = appPaths;
            _moduleErrorHandler = moduleErrorHandler;
            _registryManager = registryManager;
            _guidProvider = guidProvider;
            _prouNetClientService = prouNetClientService;
            _fileSystem = fileSystem;
            _postFlightManager = postFlightManager;
            _commandLineManager = commandLineManager;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Logon
        /// </summary>
        /// <param name="triggerPoints"></param>
        /// <param name="ini"></param>
        public virtual void Logon(IList<TriggerPoint> triggerPoints, string ini)
        {
            // Proceeds only if at least one trigger point's filter passes; an empty list gives
            // false, so nothing runs. The filters are evaluated again inside BuildClientArgs.
            if (ShouldTriggerPointBePerformed(triggerPoints))
            {
                _moduleErrorHandler.Handle(Model.Module.TriggerPoints, () =>
                {
                    ProcessLogon(triggerPoints, ini);
                });
            }
        }

        /// <summary>
        /// Logoff
        /// </summary>
        /// <param name="triggerPoints"></param>
        /// <param name="ini"></param>
        public virtual void Logoff(IList<TriggerPoint> triggerPoints, string ini)
        {
            // This check returns true unconditionally, so ProcessLogoff runs even with no trigger
            // points. That matters because the user's job files are deleted before the empty-list
            // check there.
            if (ShouldLogoffBePerformed())
            {
                _moduleErrorHandler.Handle(Model.Module.TriggerPoints, () =>
                {
                    ProcessLogoff(triggerPoints, ini);
                });
            }
        }

        #endregion Methods

        #region Helper Methods

        private bool ShouldTriggerPointBePerformed(IEnumerable<TriggerPoint> triggerPoints)
        {
            // Any stops at the first trigger point whose filter passes, so later filters may not
            // be evaluated here.
            return triggerPoints.Any(x => _filterModule.Process(x.Filter));
        }

        private bool ShouldLogoffBePerformed()
        {
            return true;
        }

        #endregion Helper Methods

        #region Logon

        /// <summary>
        /// Logon pipeline: filter and convert the trigger points, hand off PostLogin ones, group
        /// the rest into jobs, then save them. The early returns mean no XML file is written when
        /// nothing is left to schedule.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<TriggerPoint> triggerPoints, string ini)
        {
            _logManager.WriteInfo("TriggerPointsModule.ProcessLogon start");
            _logManager.WriteDebug("ini : " + ini);

            // Only reachable with an empty list if Logon's Any check was bypassed, for example
            // through an override.
            if (triggerPoints.Count == 0)
            {
                _logManager.WriteDebug("no trigger points, will not process");
                return;
            }

            // Holds only trigger points whose filters pass, in input order. An unmapped module
            // type throws here and aborts the whole logon step.
            List<ClientArgs> clientArgs = BuildClientArgs(triggerPoints);

            // Loop through post-flight trigger points first and set flag that will trigger User Trigger at the end of client
            foreach (ClientArgs clientArg in clientArgs)
            {
                // A PostLogin entry becomes a run-once post-flight item keyed by its module flag,
                // for example Appv becomes AppVApps. It uses the entry's own ini or, when that is
                // empty, the current ini, with modes GPOConfigure, Save and Support.
                if (clientArg.EventType == EventType.PostLogin)
                {
                    // Add for Nodal module to be run at return from pofl client launch

                    string iniPath = String.IsNullOrEmpty(clientArg.IniPath) ? ini : clientArg.IniPath;

                    _postFlightManager.Add(GetModuleFlag(clientArg.Module), PostFlightTiming.RunOnce, true, iniPath,
                        string.Format("{0},{1},{2}", Model.ConfigurationMode.GPOConfigure, Model.ConfigurationMode.Save, Model.ConfigurationMode.Support));
                }
            }

            // Filter out post-flight trigger points
            clientArgs = clientArgs.Where(x => x.EventType != EventType.PostLogin).ToList();

            // When every active entry was PostLogin, the method returns here, and no job file is
            // written or touched for this ini.
            if (clientArgs.Count == 0)
            {
                _logManager.WriteDebug("no active trigger points, will not process");
                return;
            }

            // With forceLogoff false, entries are grouped by interval, delay, event type, ini and
            // process name, so only exact matches share one job.
            List<CommandLineJob> commandLineJobs = BuildCommandLines(clientArgs, ini, false);
            LogCommandLines(commandLineJobs);

            // Save the CmdServiceXML file for LwCsu service to process when trigger condition occurs(Login, etc)
            String cmdServiceXmlFileName = BuildCmdServiceXmlFileName(ini);

            // The name depends only on the ini file name and the user, so a second save for the
            // same ini and user targets the same path.
            _logManager.WriteDebug("cmdServiceXmlFileName : " + cmdServiceXmlFileName);

            _logManager.WriteDebug("writing file...");
            XmlSerialization.Save(commandLineJobs, cmdServiceXmlFileName);
            _logManager.WriteInfo("TriggerPointsModule.ProcessLogon end");
        }

        /// <summary>
        /// Produces one ClientArgs per trigger point whose filter passes. Rejected ones are only
        /// logged.
        /// </summary>
        [Log]
        protected virtual List<ClientArgs> BuildClientArgs(IList<TriggerPoint> triggerPoints)
        {
            List<ClientArgs> clientArgsModels = new List<ClientArgs>();

            foreach (TriggerPoint triggerPoint in triggerPoints)
            {
                _logManager.WriteDebug(triggerPoint);

                if (!_filterModule.Process(triggerPoint.Filter))
                {
                    _logManager.WriteDebug("Filter == false, will not process");
                }
                else
                {
                    // The trigger Type is cast straight to EventType. The interval is converted
                    // from minutes to seconds, for example 5 becomes 300, while the delay is
                    // already in seconds.
                    var clientArg = new ClientArgs
                    {
                        Module = triggerPoint.Module,
                        ModuleAsString = GetModuleFlagAsString(triggerPoint.Module),
                        EventType = (EventType)triggerPoint.Type,
                        ProcessName = triggerPoint.ProcessName,
                        IntervalInSeconds = triggerPoint.IntervalInMinutes * 60,
                        DelayInSeconds = triggerPoint.DelayInSeconds,
                        IniPath = triggerPoint.IniPath

                    };

                    clientArgsModels.Add(clientArg);
                }
            }

            return clientArgsModels;
        }

        /// <summary>
        /// Groups ClientArgs into one CommandLineJob each, and every job gets exactly one exe and
        /// one matching argument string. User name, domain and SID come from the current
        /// environment, not from the trigger points.
        /// </summary>
        [Log]
        protected virtual List<CommandLineJob> BuildCommandLines(IList<ClientArgs> clientArgs, string ini, bool forceLogoff)
        {
            string userName = _computerInfo.EnvironmentUserName;
            string domainName = _computerInfo.EnvironmentUserDomainName;

            // The exe path is stored quoted for the job file; ProcessLogoff strips the quotes
            // again before running it.
            string cmdServiceExe = "\"" + _appPaths.BrisatecUserAppTriggerExe + "\"";

            // Example key without forceLogoff: interval 300, delay 0, event value 2, ini "a.ini",
            // process "x.exe" gives "300|0|2|a.ini|x.exe". Null parts join as empty text. With
            // forceLogoff the key is just the ini path, or "" for null, so all entries sharing an
            // ini collapse into one job.
            Dictionary<string, List<ClientArgs>> result = clientArgs.GroupBy(x =>
            {
                // for ninja and sneakers the logoff should always process because there can be multiple delays on logoff
                // also need to skip sneakers for the same reason because there can be multiple instances
                return forceLogoff ? x.IniPath ?? "" : string.Join("|", x.IntervalInSeconds, x.DelayInSeconds, (int) x.EventType, x.IniPath, x.ProcessName);
            }, x => x).ToDictionary(x => x.Key, x => x.ToList());

            List<CommandLineJob> commandLineJobs = new List<CommandLineJob>();

            foreach (KeyValuePair<string, List<ClientArgs>> keyValuePair in result)
            {
                List<ClientArgs> value = keyValuePair.Value;

                if (value.Count >= 1)
                {
                    // The first member of a group supplies the ini, module type, event, process,
                    // interval and delay for the job. In forceLogoff mode, members may differ in
                    // these fields, and only the first member's values are kept.
                    ClientArgs clientArg = value[0];

                    // Duplicate module names are removed, for example ClientWork plus
                    // FlexAppClient gives "VirtualDisks,FlexAppDIA". Desktop and Shortcuts both
                    // become "Shortcuts", so they appear once.
                    string modules = String.Join(",", value.Select(x => x.ModuleAsString).Distinct().ToArray());

                    // Only the first member's module type decides whether LogOff mode is used when
                    // forceLogoff is false.
                    string cmdServiceArgs = BuildFlags(clientArg.IniPath, ini, modules, clientArg.Module, forceLogoff);

                    CommandLineJob commandLineJob = new CommandLineJob
                    {
                        UserName = userName,
                        DomainName = domainName,
                        Sid = _computerInfo.Sid,
                        EventType = clientArg.EventType,
                        ProcessName = clientArg.ProcessName,
                        IntervalInSeconds = clientArg.IntervalInSeconds,
                        DelayInSeconds = clientArg.DelayInSeconds,
                        JobType = JobType.Trigger
                    };

                    commandLineJobs.Add(commandLineJob);

                    commandLineJob.CommandLineExe.Add(cmdServiceExe);
                    commandLineJob.CommandLineArgs.Add(cmdServiceArgs);
                }
            }

            return commandLineJobs;
        }

        /// <summary>
        /// Writes each job and its full command line at debug level. It indexes CommandLineArgs
        /// with the exe index, so it relies on both lists having the same length, as
        /// BuildCommandLines ensures.
        /// </summary>
        [Log]
        protected virtual void LogCommandLines(List<CommandLineJob> commandLineJobs)
        {
            _logManager.WriteDebug(string.Format("commandLineJobs count : {0}", commandLineJobs.Count));

            foreach (CommandLineJob commandLineJob in commandLineJobs)
            {
                _logManager.WriteDebug(commandLineJob);

                _logManager.WriteDebug(string.Format("CommandLineJob.CommandLineExe.Count  : {0}", commandLineJob.CommandLineExe.Count));
                _logManager.WriteDebug(string.Format("CommandLineJob.CommandLineArgs.Count : {0}", commandLineJob.CommandLineArgs.Count));

                for (int i = 0; i < commandLineJob.CommandLineExe.Count; i++)
                {
                    string exe = commandLineJob.CommandLineExe[i];
                    string args = commandLineJob.CommandLineArgs[i];

                    string commandLineJobCmd = exe + " " + args;
                    _logManager.WriteDebug("commandLineJob cmd : " + commandLineJobCmd);
                }
            }
        }

        #endregion Logon

        #region Logoff

        /// <summary>
        /// Cleans up the user's saved trigger jobs first, then runs logoff-mode client commands for
        /// virtual disk, FlexApp, App-V, MSIX and FlexApp One trigger points.
        /// </summary>
        protected virtual void ProcessLogoff(IList<TriggerPoint> triggerPoints, string ini)
        {
            string userName = _computerInfo.EnvironmentUserName;
            string domainName = _computerInfo.EnvironmentUserDomainName;

            // delete all Client Trigger files for this user
            string[] userJobFiles = Directory.GetFiles(_appPaths.CmdServiceDataPath, "*" + domainName + "_" + userName + ".CmdService.xml", SearchOption.TopDirectoryOnly);

            List<string> ignoreList = new List<string>();
            // The virtual-disk job file is kept across logoff. The comparison is an end-of-path
            // match that ignores case.
            ignoreList.Add("_VirtualDisk_" + domainName + "_" + userName + ".CmdService.xml");
            List<string> cleanupList = new List<string>();
            foreach (string userJobFile in userJobFiles)
            {
                bool skip = false;
                foreach (string fileName in ignoreList)
                {
                    if (userJobFile.EndsWith(fileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _logManager.WriteDebug("skipping file: " + userJobFile);
                        skip = true;
                        break;
                    }
                }
                if (!skip)
                {
                    cleanupList.Add(userJobFile);
                }
            }
            foreach (string deleteFile in cleanupList)
            {
                // Existence is checked again because a file listed earlier may already be gone by
                // the time it is deleted.
                if (System.IO.File.Exists(deleteFile))
                {
                    _logManager.WriteDebug("deleting file: " + deleteFile);
                    System.IO.File.Delete(deleteFile);
                }
            }

            // Cleanup has already happened at this point, so an empty list still removes the
            // user's job files.
            if (triggerPoints.Count == 0)
            {
                return;
            }

            // Filters are evaluated again here, so a trigger point whose filter fails at logoff is
            // not run.
            List<ClientArgs> clientArgs = BuildClientArgs(triggerPoints);

            //only keep Vhdx, Ninja, Appv, MSIX, and flexapp one trigger points
            clientArgs = clientArgs.Where(x => x.Module == Client.Common.Model.TriggerPointModuleType.ClientWork ||
                                               x.Module == Client.Common.Model.TriggerPointModuleType.FlexAppClient ||
                                               x.Module == Client.Common.Model.TriggerPointModuleType.Appv ||
                                               x.Module == Client.Common.Model.TriggerPointModuleType.MSIX ||
                                               x.Module == Client.Common.Model.TriggerPointModuleType.FlexAppOne
                                        ).ToList();

            // When none of the five module types is present, no logoff command runs, but the job
            // files are already deleted.
            if (clientArgs.Count == 0)
            {
                _logManager.WriteDebug("no active trigger points for thinapp, flexapp, appv, msix, or flexappone, will not run logoff process");
                return;
            }

            // we need for the flexapp one to register the VHDX jobs prior to continuing
            bool forceLogoff = true;
            // forceLogoff groups by ini only and makes BuildFlags use GPOLogOff mode. As a result,
            // each ini produces a single run covering all of its modules.
            List<CommandLineJob> commandLineJobs = BuildCommandLines(clientArgs, ini, forceLogoff);
            LogCommandLines(commandLineJobs);

            _logManager.WriteDebug("running trigger point command lines with /Logoff");
            foreach (CommandLineJob commandLineJob in commandLineJobs)
            {
                for (int i = 0; i < commandLineJob.CommandLineExe.Count; i++)
                {
                    string exe = commandLineJob.CommandLineExe[i];
                    string args = commandLineJob.CommandLineArgs[i];
                    // The jobs run one after another, in the order the groups were built. The exe is
                    // quoted for the job file; Windows' process start drops such quotes, Mono's does
                    // not, so they are taken off here.
                    _commandLineManager.Run(exe.Trim('"'), args, ProcessPriorityClass.Normal);
                }
            }
        }

        #endregion Logoff

        /// <summary>
        /// Builds the network client argument string. Example: ini "C:/cfg/a.ini", modules
        /// "VirtualDisks", no logoff gives `"&lt;client&gt;" //ini "C:\cfg\a.ini" //Module
        /// VirtualDisks //Mode GPOConfigure,Support /elevate /log "&lt;temp&gt;\ProfileUnity"`.
        /// </summary>
        [Log(Args = true)]
        protected virtual string BuildFlags(string clientArgsIni, string currentIni, string moduleFlags, TriggerPointModuleType moduleType, bool forceLogoff)
        {
            // Build the command line with config, save, support and User Environmentule flag
            var sb = new StringBuilder();

            // The leading space lets the later " /" to " //" replacement and Trim treat every
            // switch alike. Trim then removes this first space.
            sb.Append(" \"").Append(_appPaths.ProfileUnityNetClientExe).Append("\"");

            // The trigger point's own ini wins, and the current ini is used only when that is null
            // or empty.
            String ini = !String.IsNullOrEmpty(clientArgsIni) ? clientArgsIni : currentIni;

            // replace the / with \ as the client doesnt like it in ini
            ini = ini?.Replace("/", "\\");
            // If both inis are null or empty, the switch is written as /ini "" because appending
            // null adds nothing.
            sb.Append(" /ini \"").Append(ini).Append("\"");

            if (!string.IsNullOrEmpty(moduleFlags))
            {
                // An empty module list omits the /Module switch entirely.
                sb.Append(" /Module ").Append(moduleFlags);
            }

            // LogOff trigger points and every forced logoff run use GPOLogOff mode, and all others
            // use GPOConfigure. Support is always added.
            if (moduleType == TriggerPointModuleType.LogOff || forceLogoff)
            {
                sb.Append(string.Format(" /Mode {0},{1}", Model.ConfigurationMode.GPOLogOff, Model.ConfigurationMode.Support));
            }
            else
            {
                sb.Append(string.Format(" /Mode {0},{1}", Model.ConfigurationMode.GPOConfigure, Model.ConfigurationMode.Support));
            }

            // first we replace ` /` with ` //`
            sb = new StringBuilder(sb.ToString().Replace(" /", " //").Trim());

            // Force admin to run the flexapp and flexone client configure
            string lwTempLogFile = Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity");
            // These switches are appended after the slash doubling, so /elevate and /log keep a
            // single slash.
            sb.Append(" /elevate /log \"").Append(lwTempLogFile).Append("\"");

            return sb.ToString();
        }

        /// <summary>
        /// Example: ini "C:\cfg\Sales.ini", domain CORP, user user1 gives
        /// "&lt;CmdServiceDataPath&gt;\Sales_CORP_user1.CmdService.xml". A null ini gives an empty
        /// trigger name, so the file name starts with "_".
        /// </summary>
        private string BuildCmdServiceXmlFileName(string ini)
        {
            string iniFileName = Path.GetFileName(ini);
            string userName = _computerInfo.EnvironmentUserName;
            string domainName = _computerInfo.EnvironmentUserDomainName;
            string triggerName = Path.GetFileNameWithoutExtension(iniFileName);

            return Path.Combine(_appPaths.CmdServiceDataPath, triggerName + "_" + domainName + "_" + userName + ".CmdService.xml");
        }

        /// <summary>
        /// Yields the enum name of the client module, which BuildCommandLines joins into the
        /// /Module list. It throws for any module type the switch does not cover.
        /// </summary>
        private string GetModuleFlagAsString(TriggerPointModuleType module)
        {
            return GetModuleFlag(module).ToString();
        }

        /// <summary>
        /// Maps a trigger module type to the client module it runs. Several types map to
        /// Unassigned, and some pairs share a target: Desktop and Shortcuts give Shortcuts, and
        /// Printers and DefaultPrinters give Printers. Any value not listed throws, which ends the
        /// current Logon or Logoff work inside the error handler.
        /// </summary>
        private Model.Module GetModuleFlag(TriggerPointModuleType module)
        {
            switch (module)
            {
                case TriggerPointModuleType.All:
                    return Model.Module.All;

                case TriggerPointModuleType.Desktop:
                    return Model.Module.Shortcuts;

                case TriggerPointModuleType.ClientWork:
                    return Model.Module.VirtualDisks;

                case TriggerPointModuleType.RegistrySettings:
                    return Model.Module.Registry;

                case TriggerPointModuleType.LogOff:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.LogOffSave:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.Folders:
                    return Model.Module.FolderRedirection;

                case TriggerPointModuleType.Permissions:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.Drives:
                    return Model.Module.DriveMapping;

                case TriggerPointModuleType.Printers:
                    return Model.Module.Printers;

                case TriggerPointModuleType.ShellOptions:
                    return Model.Module.WindowsOptions;

                case TriggerPointModuleType.Outlook2010:
                    return Model.Module.Outlook;

                case TriggerPointModuleType.IniWriters:
                    return Model.Module.INIFiles;

                case TriggerPointModuleType.Profile:
                    return Model.Module.PortabilitySettings;

                case TriggerPointModuleType.Ie:
                    return Model.Module.InternetExplorer;

                case TriggerPointModuleType.Services:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.EnvironmentVariables:
                    return Model.Module.EnvironmentVariables;

                case TriggerPointModuleType.Odbc:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.TerminalAppCompat:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.TerminalStartApp:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.DefaultPrinters:
                    return Model.Module.Printers;

                case TriggerPointModuleType.NetworkProjector:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.Files:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.FileAssociation:
                    return Model.Module.FileAssociations;

                case TriggerPointModuleType.StartMenu:
                    return Model.Module.DesktopStartMenus;

                case TriggerPointModuleType.Events:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.Sounds:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.EmailSignature:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.Shortcuts:
                    return Model.Module.Shortcuts;

                case TriggerPointModuleType.FlexAppClient:
                    return Model.Module.FlexAppDIA;

                case TriggerPointModuleType.ApplicationLauncher:
                    return Model.Module.ApplicationLauncher;

                case TriggerPointModuleType.ApplicationRestrictions:
                    return Model.Module.AppRestrictions;

                case TriggerPointModuleType.PrivilegeElevation:
                    return Model.Module.PrivilegeElevation;

                case TriggerPointModuleType.PortAndPolicies:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.HideDrives:
                    return Model.Module.Unassigned;

                case TriggerPointModuleType.Appv:
                    return Model.Module.AppVApps;

                case TriggerPointModuleType.FlexAppOne:
                    return Model.Module.FlexAppOnes;

                case TriggerPointModuleType.MSIX:
                    return Model.Module.MsixApps;

                case TriggerPointModuleType.AzureFiles:
                    return Model.Module.Unassigned;

                default:
                    throw new Exception(string.Format("unexpected TriggerEventModuleType {0}", module));
            }
        }

        /// <summary>
        /// Flattened per-trigger-point data. The interval is already converted to seconds, and the
        /// module name is precomputed, so grouping and joining need no further lookups.
        /// </summary>
        internal class ClientArgs
        {
            #region Fields

            public int DelayInSeconds;
            public EventType EventType;
            public string IniPath;
            public int IntervalInSeconds;
            public TriggerPointModuleType Module;
            public string ModuleAsString;
            public string ProcessName;

            #endregion Fields
        }
    }
}
