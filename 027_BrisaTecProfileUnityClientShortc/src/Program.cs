/*
 * Runs a start-up cleanup utility. It fills the shared settings from the command line and the
 * config file, builds its dependencies by hand and sets up logging. Unless Debug is set, it waits
 * for the listed processes to exit before deleting marked shortcuts that have no valid target,
 * then waits for explorer before briefly creating and removing a refresh folder. Both waits block,
 * so the steps always run in that order. The exit code is 0 on success and 1 after any exception
 * reaches Main.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Common.Config;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup
{
    class Program
    {
        internal static int Main( string[] args )
        {
            try
            {
                // Both calls write into Properties.Settings.Default, which SettingsManager reads
                // on every property access, so they must run before any setting is read below.
                new CommandLineArgsManager().Map( args, Properties.Settings.Default );
                new ConfigFileManager( null ).Update( Properties.Settings.Default );

                IRegistryManager registryManager = new RegistryManager();
                IWmiManager wmiManager = new WmiManager();
                IComputerInfo computerInfo = new ComputerInfo( registryManager, wmiManager );
                ISettingsManager settingsManager = new SettingsManager( computerInfo );
                // LogFile is computed on each read and includes the current time when LogName is
                // empty, so it is read once here and the same logger is then shared by every later
                // step.
                ILogManager logManager = new LogManager( settingsManager.LogLevel, settingsManager.LogFile );

                new LogDebuggingInfo( computerInfo, logManager );

                // In debug mode neither wait runs and nothing is deleted or created; the program
                // just logs and exits with 0.
                if( settingsManager.Debug )
                {
                    logManager.WriteInfo( "Action: debug mode, nothing to do" );
                }
                else
                {
                    // wait until ISS process stops
                    WaitForProcessToExitThen( settingsManager.WaitForProcess, () =>
                        {
                            // after waiting for ISS proceses, call client to purge
                            logManager.WriteInfo( "Action: cleaning up" );
                            // These objects are built inside the action, so none of them exists
                            // until the watched processes have gone.
                            ICommandLineManager commandLineManager = new CommandLineManager( logManager );
                            IProuNetClientService clientService = new ProuNetClientService(
                                logManager,
                                new ServiceManager(
                                    logManager,
                                    registryManager,
                                    commandLineManager ) );
                            IValidTargetsFile validTargetsFile = new ValidTargetsFile( logManager );
                            IValidTargetsFileManager validTargetsFileManager = new ValidTargetsFileManager( logManager, validTargetsFile, clientService );
                            IShortcutExe shortcutExe = new ShortcutExe( commandLineManager );
                            IFilesystemSearch filesystemSearch = new FilesystemSearch( logManager );
                            IFlexAppDiaShortcutManager flexAppDiaShortcutManager =
                                new FlexAppDiaShortcutManager( logManager, filesystemSearch, shortcutExe, validTargetsFileManager );
                            flexAppDiaShortcutManager.DeleteMarkedWithoutValidTarget();
                        },
                        logManager,
                        settingsManager.WaitMaxInMs,
                        settingsManager.WaitIntervalInMs,
                        settingsManager.WaitAdditionalInMs );
                
                    // This only starts after WaitForProcessToExitThen returns, which happens only
                    // once the watched processes are gone after the extra settle delay, so a
                    // watched process that never exits keeps the program here.
                    WaitForProcessToAppearThen( "explorer", () =>
                        {
                            logManager.WriteInfo( "Action: create force refresh folder" );
                            CreateForceRefreshFolder(
                                logManager,
                                settingsManager.ForceRefreshFolder,
                                settingsManager.WaitMsBeforeCreateForceRefresh,
                                settingsManager.WaitMsBeforeDeleteForceRefresh );
                        },
                        logManager,
                        settingsManager.WaitMaxInMs,
                        settingsManager.WaitIntervalInMs,
                        settingsManager.WaitAdditionalInMs );
                }
                logManager.WriteInfo( "exiting" );
                return 0;
            }
            catch( Exception ex )
            {
                // The failure may have happened before logManager existed, or inside it, so
                // logging is rebuilt from scratch here. With an empty LogName the file name is
                // timestamped again and can differ from the run's own log.
                try
                {
                    IRegistryManager registryManager = new RegistryManager();
                    IWmiManager wmiManager = new WmiManager();
                    IComputerInfo computerInfo = new ComputerInfo( registryManager, wmiManager );
                    ISettingsManager settingsManager = new SettingsManager( computerInfo );
                    ILogManager logManager = new LogManager( settingsManager.LogLevel, settingsManager.LogFile );
                    logManager.WriteFatal( ex );
                    if( ex.InnerException != null )
                    {
                        logManager.WriteFatal( ex.InnerException );
                    }
                }
                catch
                {
                    // last ditch: write the exception to a Temp file name /prou.net.shortcutcleanup.error.log
                    System.IO.File.WriteAllText( System.IO.Path.Combine( Environment.GetEnvironmentVariable( "temp" ) ?? "", $"prou.net.shortcutcleanup.error.log" ), ex.ToString() );
                }
                // Every failure path, including the fallback temp-file write, ends with exit code
                // 1.
                return 1;
            }
        }

        /// <summary>
        /// See called method.
        /// </summary>
        internal static void WaitForProcessToExitThen(
            string processes,
            Action action,
            ILogManager logManager,
            int waitMax = 420000,
            int waitInterval = 1000,
            int waitAdditional = 15000 )
        {
            logManager?.WriteDebug( "WaitForProcessToExitThen (re)starting wait for processes=" + processes );
            // The names are split on commas without trimming, so "a, b" looks for " b" with a
            // leading space. GetProcessesByName expects names without the ".exe" extension.
            var prous = processes.Split( ',' ).ToList();
            bool processFound = prous.Any( process => Process.GetProcessesByName( process ).Length != 0 );
            logManager?.WriteDebug( $"WaitForProcessToExitThen processFound={processFound}" );
            // elapsedWait counts only sleep time, not the time spent listing processes. With
            // WaitMaxInMs 420000 and WaitIntervalInMs 1000, the loop sleeps at most 420 times
            // before giving up.
            int elapsedWait = 0;
            while( elapsedWait < waitMax && processFound )
            {
                Thread.Sleep( waitInterval );
                elapsedWait += waitInterval;
                processFound = prous.Any( process => Process.GetProcessesByName( process ).Length != 0 );
            }
            logManager?.WriteDebug( $"WaitForProcessToExitThen leaving wait loop, elapsedWait={elapsedWait} waitMax={waitMax} processFound={processFound}" );
            logManager?.WriteDebug( $"WaitForProcessToExitThen wait for additional waitAdditional={waitAdditional}, just in case" );
            // This settle delay always runs, even when no watched process was present at the
            // start. With the settings default of 5000 it adds five seconds before the recheck.
            Thread.Sleep( waitAdditional );
            processFound = prous.Any( process => Process.GetProcessesByName( process ).Length != 0 );
            if( processFound )
            {
                logManager?.WriteDebug( "WaitForProcessToExitThen process was found again, restarting wait" );
                // A watched process that reappears or never exited restarts the whole wait with
                // elapsedWait reset to zero. The recursion repeats for as long as any watched
                // process keeps being found.
                WaitForProcessToExitThen( processes, action, logManager, waitMax, waitInterval, waitAdditional );
            }
            else
            {
                logManager?.WriteDebug( "WaitForProcessToExitThen process was not found, executing action" );
                // The action runs on this thread inside the recursion, so any exception from it
                // propagates up through every pending call to Main's catch.
                action();
                logManager?.WriteDebug( "WaitForProcessToExitThen ending wait for processes=" + processes );
            }
        }

        /// <summary>
        /// Waits until at least one listed process exists, then runs the action at once. It has no
        /// settle delay and no restart, and if nothing appears within waitMax the action is skipped
        /// and the method simply returns.
        /// </summary>
        internal static void WaitForProcessToAppearThen(
            string processes,
            Action action,
            ILogManager logManager,
            int waitMax = 420000,
            int waitInterval = 1000,
            int waitAdditional = 15000 )
        {
            logManager?.WriteDebug( "WaitForProcessToAppearThen (re)STARTING wait for processes=" + processes );
            var prous = processes.Split( ',' ).ToList();
            bool processFound = prous.Any( process => Process.GetProcessesByName( process ).Length != 0 );
            logManager?.WriteDebug( $"WaitForProcessToAppearThen processFound={processFound}" );
            int elapsedWait = 0;
            // The loop stops as soon as any one of the names is found. It checks once before
            // sleeping, so a process that is already running costs no wait.
            while( elapsedWait < waitMax && !processFound )
            {
                Thread.Sleep( waitInterval );
                elapsedWait += waitInterval;
                processFound = prous.Any( process => Process.GetProcessesByName( process ).Length != 0 );
            }
            logManager?.WriteDebug( $"WaitForProcessToAppearThen leaving wait loop, elapsedWait={elapsedWait} waitMax={waitMax} processFound={processFound}" );
            if( processFound )
            {
                logManager?.WriteDebug( "WaitForProcessToAppearThen process was found, executing action" );
                action();
            }
            else
            {
                logManager?.WriteDebug( "WaitForProcessToAppearThen process was not found, will not execute action" );
            }
            logManager?.WriteDebug( "WaitForProcessToAppearThen ENDING wait for processes=" + processes );
        }

        /// <summary>
        /// Expands the folder path, waits, creates the folder, waits again and deletes it. A
        /// failure while creating the folder propagates to Main and gives exit code 1, while a
        /// failure while deleting it is only logged.
        /// </summary>
        internal static void CreateForceRefreshFolder( ILogManager logManager, string forceRefreshFolder, int waitMsBeforeCreateForceRefresh, int waitMsBeforeDeleteForceRefresh )
        {
            logManager?.WriteDebug( $"CreateForceRefreshFolder STARTING" );
            logManager?.WriteDebug( $"CreateForceRefreshFolder forceRefreshFolder             : " + forceRefreshFolder );
            logManager?.WriteDebug( $"CreateForceRefreshFolder waitMsBeforeCreateForceRefresh : {waitMsBeforeCreateForceRefresh}" );
            logManager?.WriteDebug( $"CreateForceRefreshFolder waitMsBeforeDeleteForceRefresh : {waitMsBeforeDeleteForceRefresh}" );
            // Expansion runs before the empty check. With the default setting the path resolves to
            // a ProuForceRefresh folder under the ProgramData Start Menu Programs folder.
            forceRefreshFolder = Environment.ExpandEnvironmentVariables( forceRefreshFolder );
            logManager?.WriteDebug( $"CreateForceRefreshFolder forceRefreshFolder             : " + forceRefreshFolder );
            if( string.IsNullOrEmpty( forceRefreshFolder ) )
            {
                logManager?.WriteDebug( $"CreateForceRefreshFolder forceRefreshFolder is null or empty, skipping" );
                return;
            }
            // Values of zero or below skip the sleep completely rather than being passed to
            // Thread.Sleep.
            if( waitMsBeforeCreateForceRefresh > 0 )
            {
                logManager?.WriteDebug( $"CreateForceRefreshFolder waiting" );
                Thread.Sleep( waitMsBeforeCreateForceRefresh );
            }
            logManager?.WriteDebug( $"CreateForceRefreshFolder creating dir" );
            // CreateDirectory also creates any missing parent folders and does not fail when the
            // folder already exists.
            System.IO.Directory.CreateDirectory( forceRefreshFolder );
            if( waitMsBeforeDeleteForceRefresh > 0 )
            {
                logManager?.WriteDebug( $"CreateForceRefreshFolder waiting" );
                Thread.Sleep( waitMsBeforeDeleteForceRefresh );
            }
            logManager?.WriteDebug( $"CreateForceRefreshFolder deleting dir" );
            try
            {
                // The recursive delete also removes anything placed in the folder during the wait.
                System.IO.Directory.Delete( forceRefreshFolder, true );
            }
            catch( Exception ex )
            {
                // Only the exception type and message are logged, and the method then carries on
                // to the end log line, so the run still exits with 0.
                logManager?.WriteWarning( $"CreateForceRefreshFolder problem deleting folder " + ex.GetType().Name + " " + ex.Message );
            }
            logManager?.WriteDebug( $"CreateForceRefreshFolder ENDING" );
        }
    }
}
