/*
 * Provides three cleanup steps around an install. FinalCleanup and SourceCleanup each write a
 * batch file into the configured temporary folder and launch it asynchronously. The batch pauses
 * with pings, removes folders with RMDIR and then deletes itself, so the removal runs outside the
 * calling process. FinalCleanup first kills the client and startup executables, which can include
 * the launcher, then removes the destination and the ProfileUnity temp folder. SourceCleanup
 * removes only the source folder, after several guards. PreInstallProcessCleanup stops the client
 * and container services and kills leftover processes in-process, logging each failure as a
 * warning and carrying on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class FinalCleanup : IFinalCleanup
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IConfigurationManager _configurationManager;

        public FinalCleanup(IConfigurationManager configurationManager, ICommandLineManager commandLineManager)
        {
            _commandLineManager = commandLineManager;
            _configurationManager = configurationManager;
        }

        [Log]
        public virtual void Run()
        {
            var tempPath = _configurationManager.TemporaryPath;
            // The folder is created first so the batch can be written there. CreateDirectory does
            // nothing if the folder already exists.
            Directory.CreateDirectory(tempPath);

            var cleanupPath = Path.Combine(tempPath, "prouclientcleanup.bat");
            
            // Any earlier copy of the batch is removed before the new text is written.
            if (File.Exists(cleanupPath))
            {
                File.Delete(cleanupPath);
            }

            File.WriteAllText(cleanupPath, BuildCleanupBat(_configurationManager.DestinationPathCalculated, tempPath));
            // The argument text redirects standard output and errors to a log under %temp%, which
            // is the environment's temp folder and need not equal tempPath.
            _commandLineManager.RunAsync(cleanupPath, "> %temp%\\prouclientcleanup.bat.txt 2>&1", tempPath);
        }

        private static string BuildCleanupBat(string destinationPath, string tempPath)
        {
            var sb = new StringBuilder();

            sb.AppendLine("@ECHO OFF");
            sb.AppendLine("SETLOCAL");
            // /F forces termination. A TASKKILL for an image that is not running only prints an
            // error into the log, and the script goes on.
            sb.AppendLine("TASKKILL /F /IM brisatec_userapp_trigger64.exe");
            sb.AppendLine("TASKKILL /F /IM brisatec_userapp_trigger.exe");
            sb.AppendLine("TASKKILL /F /IM vhd.exe");
            sb.AppendLine("TASKKILL /F /IM BrisaTec.ProfileUnity.Client.exe");
            sb.AppendLine("TASKKILL /F /IM BrisaTec.ProfileUnity.Client.Startup.exe");
            sb.AppendLine("TASKKILL /F /IM BrisaTec.ProfileUnity.Client.Startup.Update.exe");
            // Five pings to the loopback address take about four seconds, giving the killed
            // processes time to exit and release their files before the folders are removed.
            sb.AppendLine("ping -n 5 127.0.0.1 > nul");
            // Quotes keep a path with spaces as one argument. /s removes the whole tree and /q
            // suppresses the confirmation prompt.
            sb.Append("RMDIR /s /q \"").Append(destinationPath).Append("\"").AppendLine();
            sb.Append("RMDIR /s /q \"").Append(GetProfileUnityTempCleanupPath(tempPath)).Append("\"").AppendLine();
            // %~f0 expands to the batch file's own full path, so the script deletes itself as its
            // last step.
            sb.AppendLine("DEL \"%~f0\"");

            return sb.ToString();
        }

        //Confusing to keep track of the locations we save ProfileUnity items under %temp%.
        //Why is the installer using the client temp path to store common artifacts?
        //The logic out of IConfigurationManager determines what the temp path is,
        //but we need to cleanup ProfileUnity-specific items under %temp%.
        //We don't want to cleanup system temp or break the system if the temp path
        //is returning something unexpected.
        private static string GetProfileUnityTempCleanupPath(string tempPath)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(tempPath))
            {
                return tempPath;
            }

            // Trailing slashes are trimmed so GetFileName sees the last folder name. For example,
            // C:\Temp\ProfileUnity\ becomes C:\Temp\ProfileUnity and is returned as is, while
            // C:\Temp becomes C:\Temp\ProfileUnity.
            var normalizedTempPath = tempPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The name test ignores case, so a folder ending in \profileunity is also returned
            // unchanged.
            if (string.Equals(Path.GetFileName(normalizedTempPath), "ProfileUnity", StringComparison.OrdinalIgnoreCase))
            {
                return normalizedTempPath;
            }

            return Path.Combine(normalizedTempPath, "ProfileUnity");
        }
    }

    internal class SourceCleanup : ISourceCleanup
    {
        private readonly ICommandLineManager _commandLineManager;
        private readonly IConfigurationManager _configurationManager;

        public SourceCleanup(IConfigurationManager configurationManager, ICommandLineManager commandLineManager)
        {
            _commandLineManager = commandLineManager;
            _configurationManager = configurationManager;
        }

        [Log]
        public virtual void Run()
        {
            // Each guard returns silently: when cleanup is disabled, when there is no source path,
            // when the source equals the destination ignoring case, or when the source folder does
            // not exist.
            if (!_configurationManager.CleanupSource)
            {
                return;
            }

            var sourcePath = _configurationManager.SourcePathCalculated;
            if (string.IsNullOrEmpty(sourcePath))
            {
                return;
            }

            // Without this check the batch would delete the folder the client was just installed
            // into.
            if (string.Equals(sourcePath, _configurationManager.DestinationPathCalculated, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!Directory.Exists(sourcePath))
            {
                return;
            }

            // Cruft in source "C:\Program Files\ProfileUnity\Client.NET" will cause issues down the line.
            // Rather than copy and remove, we will delete (move) the client files out of the source (if it exists).
            var tempPath = _configurationManager.TemporaryPath;
            Directory.CreateDirectory(tempPath);

            var cleanupPath = Path.Combine(tempPath, "prousourcecleanup.bat");
            
            if (File.Exists(cleanupPath))
            {
                File.Delete(cleanupPath);
            }

            File.WriteAllText(cleanupPath, BuildCleanupBat(sourcePath));
            _commandLineManager.RunAsync(cleanupPath, "> %temp%\\prousourcecleanup.bat.txt 2>&1", tempPath);
        }

        private static string BuildCleanupBat(string sourcePath)
        {
            var sb = new StringBuilder();
            
            sb.AppendLine("@ECHO OFF");
            sb.AppendLine("SETLOCAL");
            // Ten pings wait about nine seconds before the source folder is removed.
            sb.AppendLine("ping -n 10 127.0.0.1 > nul");
            sb.Append("RMDIR /s /q \"").Append(sourcePath).Append("\"").AppendLine();
            sb.AppendLine("DEL \"%~f0\"");

            return sb.ToString();
        }
    }

    // Stops the ProfileUnity client service (and the container service, if installed) and kills any remaining
    // ProfileUnity processes before DoInstallWork() begins file operations against the destination directory.
    internal class PreInstallProcessCleanup : IPreInstallProcessCleanup
    {
        /// <summary>
        /// This name is passed to the service manager for the container service. The client service
        /// goes through its own wrapper instead.
        /// </summary>
        private const string ContainerServiceName = "BrisatecContainerService";
        /// <summary>
        /// The names carry no .exe suffix, as GetProcessesByName expects. The list includes the
        /// startup executable, which is why KillProcesses skips its own process and its parent.
        /// </summary>
        private static readonly string[] ProcessNamesToKill = { "BrisaTec.ProfileUnity.Client", "brisatec_userapp_trigger64", "brisatec_userapp_trigger", "vhd", "BrisaTec.ProfileUnity.Client.Startup" };

        private readonly IProuNetClientService _prouNetClientService;
        private readonly IServiceManager _serviceManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly ILogManager _logManager;

        public PreInstallProcessCleanup(
            IProuNetClientService prouNetClientService,
            IServiceManager serviceManager,
            IConfigurationManager configurationManager,
            ILogManager logManager)
        {
            _prouNetClientService = prouNetClientService;
            _serviceManager = serviceManager;
            _configurationManager = configurationManager;
            _logManager = logManager;
        }

        [Log]
        public virtual void Run()
        {
            // Services are stopped before the process sweep. Each step catches its own exceptions,
            // so a failure in one does not prevent the next.
            StopClientService();
            StopContainerService();
            KillProcesses();
        }

        private void StopClientService()
        {
            try
            {
                if (!_prouNetClientService.IsInstalled())
                {
                    _logManager.WriteDebug("client service is not installed, skipping stop");
                    return;
                }

                // A stop is sent to the client service only when it is both installed and running.
                if (!_prouNetClientService.IsRunning())
                {
                    _logManager.WriteDebug("client service is not running, skipping stop");
                    return;
                }

                _logManager.WriteDebug("stopping client service before file operations");
                _prouNetClientService.Stop(_configurationManager.ServiceTimeoutInMs);
                _logManager.WriteDebug("client service stopped");
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("failed to stop client service, continuing: " + ex.Message);
            }
        }

        private void StopContainerService()
        {
            try
            {
                // Unlike the client service, the container service is sent a stop whenever it is
                // installed, without a running check.
                if (!_serviceManager.IsInstalled(ContainerServiceName))
                {
                    _logManager.WriteDebug("container service is not installed, skipping stop");
                    return;
                }

                _logManager.WriteDebug("stopping container service before file operations");
                _serviceManager.Stop(ContainerServiceName, _configurationManager.ServiceTimeoutInMs);
                _logManager.WriteDebug("container service stopped");
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("failed to stop container service, continuing: " + ex.Message);
            }
        }

        private void KillProcesses()
        {
            var selfPid = Process.GetCurrentProcess().Id;

            // Capture the parent PID before any kills so a stale PID after reuse doesn't
            // cause us to mis-skip an unrelated process.
            var parentPid = GetParentProcessId(selfPid);
            // A result of -1 matches no real process ID, so no parent is excluded when the lookup
            // fails.
            if (parentPid > 0)
            {
                _logManager.WriteDebug($"parent process PID: {parentPid} — will be excluded from kill list");
            }

            foreach (var processName in ProcessNamesToKill)
            {
                try
                {
                    // Each name has its own try block. An exception ends work on that name only,
                    // and the loop moves on to the next name.
                    var processes = Process.GetProcessesByName(processName);
                    foreach (var process in processes)
                    {
                        // Disposing each Process releases its handle after the check or kill.
                        using (process)
                        {
                            if (process.Id == selfPid)
                            {
                                _logManager.WriteDebug($"skipping self (PID {selfPid})");
                                continue;
                            }

                            if (process.Id == parentPid)
                            {
                                _logManager.WriteDebug($"skipping parent {process.ProcessName} (PID {parentPid})");
                                continue;
                            }

                            _logManager.WriteDebug($"killing {process.ProcessName} (PID {process.Id})");
                            process.Kill();
                            // This waits up to 2000 ms for the process to exit. A timeout is only
                            // logged.
                            if (!process.WaitForExit(2000))
                            {
                                _logManager.WriteWarning($"process {process.Id} did not terminate within 2 seconds after Kill()");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("failed to kill process '" + processName + "': " + ex.Message);
                }
            }
        }

        // queries WMI for the parent PID of the given process.
        // returns -1 if the parent cannot be determined.
        private int GetParentProcessId(int pid)
        {
            try
            {
                // The WMI query filters Win32_Process by the numeric PID and returns its
                // ParentProcessId.
                using (var query = new ManagementObjectSearcher($"SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {pid}"))
                using (var results = query.Get())
                {
                    // Only the first matching row is read. With no rows the method falls through
                    // and returns -1.
                    foreach (ManagementObject obj in results)
                    {
                        // Convert.ToInt32 turns the WMI property value into an int.
                        return Convert.ToInt32(obj["ParentProcessId"]);
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug("unable to determine parent PID: " + ex.Message);
            }
            return -1;
        }
    }

}
