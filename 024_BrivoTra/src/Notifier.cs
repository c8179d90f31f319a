/*
 * Runs one logon or logoff notification per process. The constructor logs startup details and
 * resolves the machine name. UpdateLogon then parses the command line and branches on the DiskMode
 * setting. In FlexDisk mode it sends a user state change message through the injected client and
 * throws if the send fails. In Vhd mode it copies command-line overrides into the process-wide
 * Settings.Default and runs a VhdHandler under a per-user global mutex. DetermineVhdPath writes
 * VirtualDiskPath before ToolBox.GetVhdFilePath reads it, so these steps must stay in this order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using FlexDisk.Common.Tools;
using FlexDiskMessages.Vmware;
using Ninject.Extensions.Logging;
using BrivoTra.Disk;
using BrivoTra.FlexDisk;
using BrivoTra.Properties;
using BrivoTra.Utility;

namespace BrivoTra
{
    public class Notifier
    {
        private readonly ILogger _logger;
        private readonly IFlexDiskClient _flexDiskClient;
        /// <summary>
        /// Short name: the resolved host name cut at its first dot, or "Unknown" when DNS
        /// resolution fails.
        /// </summary>
        private string _machineName;
        /// <summary>
        /// Full resolved host name; it stays null when resolution throws, and is sent as-is in
        /// FlexDisk messages.
        /// </summary>
        private string _hostName;
        /// <summary>
        /// ExpandEnvironmentVariables returns this token unchanged when VCSERVER is unset, which
        /// NotifyFlexDisk uses to detect that case.
        /// </summary>
        private const string VcServerEnvVariable = "%VCSERVER%";

        public Notifier(ILogger logger, IFlexDiskClient flexDiskClient)
        {
            _logger = logger;
            _flexDiskClient = flexDiskClient;

            _logger.Info("Notifier executable started.");
            _logger.Info("Version: " + Assembly.GetExecutingAssembly().GetName().Version);
            _logger.Info("Command Line: " + Environment.CommandLine);
            _logger.Debug("Getting local hostname.");
            // Runs here so _machineName is set before UpdateLogon uses it for machine-level
            // events.
            GetLocalMachineName();
            _logger.Debug("Current user: " + Environment.UserName + " Domain: " + Environment.UserDomainName);
        }

        /// <summary>
        /// Example: "ws7.lab.local" leaves _hostName as "ws7.lab.local" and _machineName as "ws7".
        /// Only SocketException is caught, so any other error escapes the constructor.
        /// </summary>
        protected void GetLocalMachineName()
        {
            try
            {
                _machineName = Dns.GetHostEntry(Dns.GetHostName()).HostName;
                _hostName = _machineName;
                _logger.Debug("Resolved local host to: " + _hostName + ".");

                var index = _machineName.IndexOf(".", StringComparison.Ordinal);
                if (index != -1)
                {
                    _machineName = _machineName.Substring(0, index);
                }
            }
            catch (SocketException ex)
            {
                _logger.Error("Failed to resolve local computer name using DNS. Error: " + ex.Message);
                _machineName = "Unknown";
            }
        }

        public void UpdateLogon()
        {
            Options options = new Options();

            // Any parse failure returns without doing anything; the SID hint is logged only when
            // no SID was parsed.
            if (!CommandLine.Parser.Default.ParseArguments(Environment.GetCommandLineArgs(), options))
            {
                if (string.IsNullOrEmpty(options.UserSid))
                {
                    _logger.Debug("Failed to parse command line options. Please specify SID by using -s <sidval> on the command line.");
                }
                return;
            }

            // machine level, set the current username to the machine name and the value to S-1-5-18
            if (options.MachineLevel)
            {
                options.UserName = _machineName;
                options.UserSid = "S-1-5-18";
            }

            // The comparison ignores case. Any value other than FlexDisk or Vhd only logs an error
            // and returns without throwing.
            if (Settings.Default.DiskMode.Equals("FlexDisk", StringComparison.CurrentCultureIgnoreCase))
            {
                NotifyFlexDisk(options);
            }
            else if (Settings.Default.DiskMode.Equals("Vhd", StringComparison.CurrentCultureIgnoreCase))
            {
                // A path given on the command line wins over the stored setting. Either way
                // DetermineVhdPath may replace it with one probed, per-user path.
                if (!string.IsNullOrEmpty(options.VhdPath))
                {
                    _logger.Debug("Using VHD Path Specified: " + options.VhdPath);
                    DetermineVhdPath(options, options.VhdPath);
                }
                else
                {
                    _logger.Debug("Using VHD Path from Settings");
                    DetermineVhdPath(options, Settings.Default.VirtualDiskPath);
                }

                if (!string.IsNullOrEmpty(options.VhdFormat))
                {
                    _logger.Debug("Using VHD Format Specified: " + options.VhdFormat);
                    Settings.Default.VirtualDiskFormat = options.VhdFormat;
                }

                if (!string.IsNullOrEmpty(options.VhdSize))
                {
                    _logger.Debug("Using VHD Size Specified: " + options.VhdSize);
                    // Convert.ToInt32 throws on a non-numeric size; the exception reaches Main,
                    // which sets exit code 1.
                    Settings.Default.VirtualDiskSizeInGB = Convert.ToInt32(options.VhdSize);
                }

                if (!string.IsNullOrEmpty(options.VhdCompression))
                {
                    bool compression;
                    // Unlike size, an unparsable compression value is only warned about and the
                    // stored setting is kept.
                    if (bool.TryParse(options.VhdCompression, out compression))
                    {
                        _logger.Debug("Using VHD compression Specified: " + options.VhdCompression);
                        Settings.Default.VirtualDiskCompression = compression;
                    }
                    else
                    {
                        _logger.Warn("Failed to parse compression option: " + options.VhdCompression);
                    }
                }

                // Multi-session is on when either the setting or the command-line flag is true.
                HandleVhd(options.UserSid, options.UserName,
                    Settings.Default.MultiSession || options.MultiSession);
            }
            else
            {
                _logger.Error(
                    "Invalid disk mode specified: " + Settings.Default.DiskMode + ". Please specify 'Vhd' or 'FlexDisk'");
            }
        }

        /// <summary>
        /// Splits a comma-separated list of candidate locations. With one token or fewer, the
        /// original string is stored unchanged. With several, every candidate is probed by writing
        /// a temp file, and the first reachable one holding an existing VHD is chosen, else the
        /// first reachable one. It throws when none is reachable.
        /// </summary>
        private void DetermineVhdPath(Options options, string vhdPath)
        {
            string[] paths = vhdPath.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            _logger.Debug($"Determining final path based on input Path: {vhdPath}. Token length: {paths.Length}.");

            if (paths.Length > 1)
            {
                _logger.Debug("Multiple VHD paths were specified. Attempting to determine if the paths given are reachable.");
                List<string> foundPaths = new List<string>();

                foreach (var path in paths)
                {
                    try
                    {
                        // Must be set first, because GetVhdFilePath reads
                        // Settings.Default.VirtualDiskPath to build this candidate's per-user
                        // path.
                        Settings.Default.VirtualDiskPath = path;

                        _logger.Debug("Attempting to create temp file on the share to ensure that it is reachable.");
                        var interimFilePath = ToolBox.GetVhdFilePath(options.UserName);
                        // No separator is added, so the probe sits in the VHD's own folder, e.g.
                        // "...\disk.vhdx" becomes "...\disk.vhdx<guid>_tempcanbedeleted.dat".
                        var testFilePath = interimFilePath + $"{Guid.NewGuid()}_tempcanbedeleted.dat";

                        _logger.Debug("Creating the directory: " + Path.GetDirectoryName(testFilePath) + ".");
                        Directory.CreateDirectory(Path.GetDirectoryName(testFilePath));

                        _logger.Debug("Directory created. Creating the file: " + testFilePath + ".");
                        _logger.Debug("Testing to see if path can be created: " + testFilePath + ".");

                        // The empty using block creates the file and closes its handle at once, so
                        // the Delete below can succeed.
                        using (File.Create(testFilePath))
                        {
                        }

                        _logger.Debug("Test path: " + testFilePath + " was created. Deleting the temp file and using path: " + interimFilePath + " as the VHD path.");

                        File.Delete(testFilePath);
                        foundPaths.Add(interimFilePath);
                    }
                    catch (Exception e)
                    {
                        // A failing candidate is only logged and skipped; a directory created for
                        // it is left in place.
                        _logger.Debug($"Error when checking to ensure that the path: {path} is usable. Error: {e}");
                    }
                }

                if (foundPaths.Count == 0)
                {
                    _logger.Error("None of the paths given were reachable. Please check the paths and try again.");
                    // This propagates out of UpdateLogon to Main, which turns it into exit code 1.
                    throw new Exception("None of the paths given were reachable. Please check the paths and try again.");
                }

                var existingPathFound = false;

                // Loop through all the paths and see if any VHDs exist. Use the first one found.
                foreach (var foundPath in foundPaths)
                {
                    // foundPaths holds already expanded per-user paths, so the stored setting
                    // becomes a concrete file path, not a template.
                    if (File.Exists(foundPath))
                    {
                        _logger.Debug("Found existing VHD at path: " + foundPath + ". Using this path as the VHD path.");
                        Settings.Default.VirtualDiskPath = foundPath;
                        existingPathFound = true;
                        break;
                    }
                }

                // We did not find any existing VHD, just use the first one found
                if (!existingPathFound)
                {
                    _logger.Info("No existing VHD was found in the list of paths given. Using the first path in the list as the VHD path.");
                    // Reachable paths keep their input order, so this is the earliest reachable
                    // entry.
                    Settings.Default.VirtualDiskPath = foundPaths[0];
                }
            }
            else
            {
                Settings.Default.VirtualDiskPath = vhdPath;
            }
        }

        /// <summary>
        /// Serializes VHD work per user through a global mutex named after the sanitized user name,
        /// waiting up to 300000 ms (5 minutes). A Win32Exception is logged and rethrown. A timeout
        /// is only logged, so UpdateLogon returns normally in that case.
        /// </summary>
        private void HandleVhd(string userSid, string userName, bool multiSession)
        {
            var vhdHandler = new VhdHandler(userSid, userName, multiSession);
            _logger.Info($"Executing VHD handling routine. User: {userName}. Sid: {userSid}. Multi-session: {multiSession}.");

            try
            {
                MutexUtil.MutexLock(@"Global\DetachProfileDisk-" + ToolBox.SanitizeFileName(userName), 300000, () =>
                {
                    vhdHandler.Execute();
                });
                _logger.Info("VHD handling routine completed successfully.");
            }
            catch (Win32Exception ex)
            {
                _logger.Error($"Error when processing VHD for user: {userName} - SID: {userSid}. Error: {ex}");
                throw;
            }
            catch (TimeoutException ex)
            {
                _logger.Error($"Mutex error. Error: {ex}");
            }
        }

        /// <summary>
        /// Builds the state change message from the options: Connected is the inverse of the logoff
        /// flag, EventTime is UTC, and MachineId is the guest VM UUID. An empty VC server name is
        /// sent when the variable is unset.
        /// </summary>
        private void NotifyFlexDisk(Options options)
        {
            _logger.Debug("Publishing state change message.");
            string machineId = UuidUtility.GetGuestVmUuid();
            string vcServerName = Environment.ExpandEnvironmentVariables(VcServerEnvVariable);
            if (vcServerName == VcServerEnvVariable)
            {
                _logger.Debug("No VC server environment variable set.");
                vcServerName = string.Empty;
            }
            else
            {
                _logger.Debug("Found VC server environment variable: " + vcServerName + " sending that information to flexdisk.");
            }

            UserStateChangeMessage userStateChange = new UserStateChangeMessage
            {
                Connected = !options.Logoff,
                InsideGuestSourced = true,
                UserSid = options.UserSid,
                UserName = options.UserName,
                MachineName = _machineName,
                HostName = _hostName,
                EventTime = DateTime.UtcNow,
                MachineId = machineId,
                VcServerName = vcServerName,
                MachineLevel = options.MachineLevel
            };
            _logger.Info("Sending state change information to FlexDisk.");
            
            if (!_flexDiskClient.SendUserEvent(userStateChange))
            {
                // A false return from the client becomes an exception, which Main turns into exit
                // code 1.
                throw new InvalidOperationException("Failed to send user state change message to FlexDisk.");
            }
            _logger.Info("FlexDisk state change information operation completed.");
        }
    }
}
