/*
 * Implements the MSI custom actions that hand installation and removal off to a separate updater
 * executable. The install and uninstall actions each resolve the install directory from an MSI
 * property and check that the updater exists there. Install also copies selected MSI properties
 * into the updater's exe.config. Both then start the updater through WMI Win32_Process.Create and
 * return without waiting for it to finish. Progress and status go to the MSI UI through Utility
 * and are mirrored into the PROFILEUNITY_PROGRESS and PROFILEUNITY_STATUS properties. A separate
 * action extracts an embedded EULA and writes an instruction file when ACCEPTEULA is not 1, and it
 * blocks only silent installs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Deployment.WindowsInstaller;

namespace BrisaTec.ProfileUnity.Client.CustomAction
{
    public class CustomActions
    {
        /// <summary>
        /// Returns Failure when the install directory property is empty, the updater or its
        /// directory is missing, or the launch fails. A failure while writing the config is only
        /// logged. Success means the updater process was started, not that it finished its work.
        /// </summary>
        [CustomAction]
        public static ActionResult ProfileUnityInstall(Session session)
        {
            // The wrapper throws ArgumentNullException on a null session, and it is created
            // outside the try, so that exception leaves the action instead of turning into
            // Failure.
            var msiSession = new MsiSession(session);
            
            try 
            {
                Utility.Log(msiSession, "ProfileUnityInstall Start", MsiSession.InstallMessage.INFO);

                var statementName = "Installing and configuring ProfileUnityClient.";
                // False makes ExecuteProfileUnityDirectly pass only /CleanupSource to the updater,
                // without /Uninstall.
                bool isUninstall = false;

                // Debug trace
                Utility.Log(msiSession, $"*** DEBUG: Starting ProfileUnityInstall with direct EXE execution ***", MsiSession.InstallMessage.INFO);

                // Resetting the total to 100 ticks must come before any increment, so that each
                // later IncrementProgressBar value reads as a percentage of the bar.
                Utility.ResetProgressBar(msiSession, 100);
                Utility.StatusMessage(msiSession, "Initializing ProfileUnityClient installation...");
                Utility.IncrementProgressBar(msiSession, 5);

                // Set initial progress and status properties
                session["PROFILEUNITY_PROGRESS"] = "5";
                session["PROFILEUNITY_STATUS"] = "Starting ProfileUnityClient " + statementName;

                Utility.Log(msiSession, "Starting ProfileUnityClient " + statementName + " process", MsiSession.InstallMessage.INFO);

                // Get installation directory
                string installDir = GetInstallDir(msiSession);
                // GetInstallDir has already logged the missing property, so this path returns
                // without a message of its own.
                if (string.IsNullOrEmpty(installDir))
                {
                    return ActionResult.Failure;
                }

                // Construct paths to the updater executable
                string executablePath = Path.Combine(installDir, "BrisaTec.ProfileUnity.Client.Startup.Update.exe");
                // The updater is started with the install directory as its current directory,
                // through the CurrentDirectory parameter of Win32_Process.Create.
                string workingDirectory = installDir;

                Utility.Log(msiSession, "ProfileUnityInstall executablePath   : " + executablePath, MsiSession.InstallMessage.INFO);
                Utility.Log(msiSession, "ProfileUnityInstall workingDirectory : " + workingDirectory, MsiSession.InstallMessage.INFO);

                // Check if ProfileUnity executable exists
                Utility.StatusMessage(msiSession, "Locating ProfileUnity executable...");
                Utility.IncrementProgressBar(msiSession, 5);
                
                // Checked here because Win32_Process.Create would only report a numeric code for a
                // missing file, with no path in the log.
                if (!File.Exists(executablePath))
                {
                    string error = $"ProfileUnity executable not found at: {executablePath}";
                    session["PROFILEUNITY_STATUS"] = "Error: " + error;
                    Utility.StatusMessage(msiSession, "Error: ProfileUnity executable not found");
                    Utility.Log(msiSession, error, MsiSession.InstallMessage.ERROR);
                    Utility.Log(msiSession, "Please ensure pupclient.zip has been extracted to the BrisatecClientInstaller folder", MsiSession.InstallMessage.ERROR);
                    return ActionResult.Failure;
                }

                if (!Directory.Exists(workingDirectory))
                {
                    string error = $"Working directory not found at: {workingDirectory}";
                    session["PROFILEUNITY_STATUS"] = "Error: " + error;
                    Utility.StatusMessage(msiSession, "Error: Installation directory not found");
                    Utility.Log(msiSession, error, MsiSession.InstallMessage.ERROR);
                    return ActionResult.Failure;
                }

                Utility.StatusMessage(msiSession, "Preparing to execute ProfileUnity installer...");
                Utility.Log(msiSession, $"Found executable at: {executablePath}", MsiSession.InstallMessage.INFO);
                Utility.Log(msiSession, $"Working directory: {workingDirectory}", MsiSession.InstallMessage.INFO);
                Utility.IncrementProgressBar(msiSession, 5);

                // Update the shipped config from the MSI properties before the updater launches;
                // non-critical, so never fail the install if this step errors.
                try
                {
                    Utility.StatusMessage(msiSession, "Applying installer options to configuration...");
                    // The edits are made to an in-memory XmlDocument and saved once at the end, so
                    // an exception thrown before the Save call leaves the file on disk as it was.
                    ApplyMsiPropertiesToShippedConfig(msiSession, session, installDir);
                    Utility.IncrementProgressBar(msiSession, 2);
                }
                catch (Exception cfgEx)
                {
                    // Only a warning is logged, and the install then continues to launch the
                    // updater with whatever config is on disk.
                    Utility.Log(msiSession, $"Config property update failed (non-critical): {cfgEx.GetType().Name} {cfgEx.Message}", MsiSession.InstallMessage.WARNING);
                }

                // With totalSteps 100, the launch path adds the last 100 − 15 = 85 ticks to the
                // bar.
                return ExecuteProfileUnityDirectly(msiSession, session, executablePath, workingDirectory, isUninstall, statementName, 100);
            }
            catch (Exception e)
            {
                // Setting properties or sending messages can throw again inside this handler, so
                // those calls are wrapped to guarantee that Failure is still returned.
                try
                {
                    session["PROFILEUNITY_PROGRESS"] = "0";
                    session["PROFILEUNITY_STATUS"] = "Error: " + e.Message;
                    Utility.StatusMessage(msiSession, $"Installation failed: {e.Message}");
                    Utility.Log(msiSession, "ProfileUnity Installation failed: " + e.Message, MsiSession.InstallMessage.ERROR);
                    Utility.Log(msiSession, "Stack trace: " + e.StackTrace, MsiSession.InstallMessage.ERROR);
                }
                catch 
                {
                    // If anything fails, just continue
                }

                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Follows the same flow as install, except that it passes /Uninstall, starts the bar at
        /// 10, skips the config update and treats a missing updater as already removed.
        /// </summary>
        [CustomAction]
        public static ActionResult ProfileUnityUninstall(Session session)
        {
            var msiSession = new MsiSession(session);
            
            try 
            {
                var statementName = "Uninstalling ProfileUnityClient.";
                bool isUninstall = true;

                // Debug trace
                Utility.Log(msiSession, $"*** DEBUG: Starting ProfileUnityUninstall with direct EXE execution ***", MsiSession.InstallMessage.INFO);

                Utility.ResetProgressBar(msiSession, 100);
                Utility.StatusMessage(msiSession, "Initializing ProfileUnityClient uninstallation...");
                // Ticks on this path: 10 here, 5 when locating the updater, then 85 either from
                // the missing-file branch or from the launch, giving 100 in both cases.
                Utility.IncrementProgressBar(msiSession, 10);

                // Set initial progress and status properties
                session["PROFILEUNITY_PROGRESS"] = "10";
                session["PROFILEUNITY_STATUS"] = "Starting ProfileUnity " + statementName;

                Utility.Log(msiSession, "Starting ProfileUnityClient " + statementName + " process", MsiSession.InstallMessage.INFO);

                // Get installation directory
                string installDir = GetInstallDir(msiSession);
                if (string.IsNullOrEmpty(installDir))
                {
                    return ActionResult.Failure;
                }

                // Construct paths to the updater executable
                string executablePath = Path.Combine(installDir, "BrisaTec.ProfileUnity.Client.Startup.Update.exe");
                string workingDirectory = installDir;

                Utility.Log(msiSession, $"ProfileUnityUninstall executablePath   : {executablePath}", MsiSession.InstallMessage.INFO);
                Utility.Log(msiSession, $"ProfileUnityUninstall workingDirectory : {workingDirectory}", MsiSession.InstallMessage.INFO);

                // Check if ProfileUnity executable exists
                Utility.StatusMessage(msiSession, "Locating uninstall executable...");
                Utility.IncrementProgressBar(msiSession, 5);
                
                // A missing updater returns Success, so the MSI uninstall is not blocked by files
                // that are already gone.
                if (!File.Exists(executablePath))
                {
                    string error = $"ProfileUnity executable not found at: {executablePath}";
                    session["PROFILEUNITY_STATUS"] = "Warning: " + error;
                    Utility.StatusMessage(msiSession, "Warning: Uninstall executable not found, assuming already removed");
                    Utility.Log(msiSession, error, MsiSession.InstallMessage.WARNING);
                    
                    // If the executable doesn't exist, assume uninstallation is already complete
                    session["PROFILEUNITY_PROGRESS"] = "100";
                    session["PROFILEUNITY_STATUS"] = "Uninstallation completed (files already removed)";
                    Utility.StatusMessage(msiSession, "Uninstallation completed");
                    
                    Utility.IncrementProgressBar(msiSession, 85);
                    return ActionResult.Success;
                }

                return ExecuteProfileUnityDirectly(msiSession, session, executablePath, workingDirectory, isUninstall, statementName, 100);
            }
            catch (Exception e)
            {
                session["PROFILEUNITY_PROGRESS"] = "0";
                session["PROFILEUNITY_STATUS"] = "Error: " + e.Message;
                Utility.StatusMessage(msiSession, $"Uninstallation failed: {e.Message}");
                Utility.Log(msiSession, "ProfileUnity Uninstallation failed: " + e.Message, MsiSession.InstallMessage.ERROR);

                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Main execution method that runs ProfileUnity EXE directly (no log monitoring)
        /// </summary>
        private static ActionResult ExecuteProfileUnityDirectly(
            MsiSession msiSession, 
            Session session, 
            string executablePath, 
            string workingDirectory, 
            bool isUninstall, 
            string actionType, 
            int totalSteps)
        {
            // Starts the updater as a process that msiexec does not own and does not wait for it.
            // Only a WMI error code or an exception produces Failure.
            Utility.StatusMessage(msiSession, $"Starting ProfileUnity {(isUninstall ? "uninstallation" : "installation")}...");
            Utility.Log(msiSession, $"=== LAUNCHING INDEPENDENT PROCESS VIA WMI (FIRE-AND-FORGET) ===", MsiSession.InstallMessage.INFO);

            // For uninstall this gives "/Uninstall /CleanupSource". For install the leading space
            // of " /CleanupSource" is trimmed away.
            string arguments = ((isUninstall ? "/Uninstall" : "") + " /CleanupSource").Trim();

            // Full command line shown first — this is what executes
            string cmdLine = $"\"{executablePath}\" {arguments}".Trim();
            Utility.Log(msiSession, $"Command line: {cmdLine}", MsiSession.InstallMessage.INFO);
            Utility.Log(msiSession, $"Working Directory: {workingDirectory}", MsiSession.InstallMessage.INFO);

            try
            {
                // Use WMI Win32_Process.Create so the process is launched independently of msiexec.
                int newProcessId;
                // Win32_Process.Create is invoked as a static method on the class object, so no
                // instance is needed. The using blocks dispose the WMI objects.
                using (var processClass = new System.Management.ManagementClass("Win32_Process"))
                {
                    // GetMethodParameters returns the in-parameter object that InvokeMethod
                    // expects. Its property names must match the WMI method's parameter names
                    // exactly.
                    var methodParams = processClass.GetMethodParameters("Create");
                    methodParams["CommandLine"] = cmdLine;
                    methodParams["CurrentDirectory"] = workingDirectory;

                    // Launch fully detached: hide the console window for silent installs.
                    string msiUiLevel = session["UILevel"];
                    // In MSI, UILevel 2 is no UI and 3 is basic UI. Any other level, or an unset
                    // property that comes back empty, shows the window.
                    bool silentInstall = msiUiLevel == "2" || msiUiLevel == "3";
                    using (var startupClass = new System.Management.ManagementClass("Win32_ProcessStartup"))
                    using (var startupInfo = startupClass.CreateInstance())
                    {
                        if (silentInstall)
                        {
                            startupInfo["ShowWindow"] = (ushort)0; // SW_HIDE
                            Utility.Log(msiSession, $"Silent install (UILevel={msiUiLevel}) — process window hidden", MsiSession.InstallMessage.INFO);
                        }
                        else
                        {
                            startupInfo["ShowWindow"] = (ushort)4; // SW_SHOWNOACTIVATE
                            Utility.Log(msiSession, $"GUI install (UILevel={msiUiLevel}) — process window shown without activation", MsiSession.InstallMessage.INFO);
                        }
                        // The startup object is created from Win32_ProcessStartup and carries only
                        // the ShowWindow choice made above.
                        methodParams["ProcessStartupInformation"] = startupInfo;

                        Utility.Log(msiSession, $"Invoking WMI Win32_Process.Create...", MsiSession.InstallMessage.INFO);

                        // Fire-and-forget: Create returns immediately on success.
                        var methodResult = processClass.InvokeMethod("Create", methodParams, null);

                        // ReturnValue 0 means the process was created. Any other code is turned
                        // into text and returns Failure without throwing.
                        uint returnValue = Convert.ToUInt32(methodResult["ReturnValue"]);
                        if (returnValue != 0)
                        {
                            string errorDesc = WmiReturnValueToString(returnValue);
                            Utility.Log(msiSession, $"WMI Win32_Process.Create failed: {errorDesc} (code {returnValue})", MsiSession.InstallMessage.ERROR);
                            Utility.StatusMessage(msiSession, "Failed to start ProfileUnity process");
                            return ActionResult.Failure;
                        }

                        // The ProcessId output is used only for the log and the status property.
                        // Nothing monitors the process afterwards.
                        newProcessId = Convert.ToInt32(methodResult["ProcessId"]);
                    }
                }

                Utility.Log(msiSession, $"Independent process launched via WMI — PID: {newProcessId}", MsiSession.InstallMessage.INFO);
                Utility.Log(msiSession, "Returning immediately so MSI can finish and release file locks", MsiSession.InstallMessage.INFO);

                // Return Success immediately so MSI can complete and release all file locks.
                session["PROFILEUNITY_PROGRESS"] = "100";
                session["PROFILEUNITY_STATUS"] = $"ProfileUnity {actionType} launched successfully (PID {newProcessId})";
                Utility.StatusMessage(msiSession, $"ProfileUnity {(isUninstall ? "uninstallation" : "installation")} launched — completing installer...");
                // Example: totalSteps 100 adds 85 ticks, which closes the bar after the 15 ticks
                // the uninstall path has used so far.
                Utility.IncrementProgressBar(msiSession, totalSteps - 15);

                // The updater's own exit code never reaches MSI. Success here only reflects a
                // successful process creation.
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                // WMI connection or invocation errors, such as a ManagementException, arrive here
                // as exceptions rather than as a ReturnValue.
                Utility.StatusMessage(msiSession, $"Execution failed: {ex.Message}");
                Utility.Log(msiSession, $"Exception launching ProfileUnity process: {ex.Message}", MsiSession.InstallMessage.ERROR);
                Utility.Log(msiSession, $"Stack trace: {ex.StackTrace}", MsiSession.InstallMessage.ERROR);
                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Maps the Win32_Process.Create return codes handled here to text. Any other value falls
        /// to the default branch, which keeps the number in the message.
        /// </summary>
        private static string WmiReturnValueToString(uint returnValue)
        {
            switch (returnValue)
            {
                case 2:  return "Access denied";
                case 3:  return "Insufficient privilege";
                case 8:  return "Unknown failure";
                case 9:  return "Path not found";
                case 21: return "Invalid parameter";
                default: return $"Unknown error ({returnValue})";
            }
        }

        /// <summary>
        /// Writes the MSI installer option properties into the shipped updater's exe.config user settings
        /// so the deployment reads the values set on the MSI. Only the updater's exe.config is updated.
        /// </summary>
        private static void ApplyMsiPropertiesToShippedConfig(MsiSession msiSession, Session session, string installDir)
        {
            // The config is the updater's executable path with ".config" appended, in the same
            // install directory.
            string configFile = Path.Combine(installDir, "BrisaTec.ProfileUnity.Client.Startup.Update.exe.config");
            // A missing config is only a warning and the method returns without throwing, so the
            // caller goes on to launch the updater.
            if (!File.Exists(configFile))
            {
                Utility.Log(msiSession, $"ApplyMsiPropertiesToShippedConfig skipped - config not found at {configFile}", MsiSession.InstallMessage.WARNING);
                return;
            }

            // Installer options exposed by the MSI, mapped to the setting names the updater reads
            // from the shipped exe.config (userSettings section).
            var settings = new Dictionary<string, string>
            {
                { "USERINI", "UserINIPath" },
                { "SYSINI", "INIPath" },
                { "SVCCRED", "ClientServiceCredsPath" },
                { "SYSSVCCRED", "ClientServiceUseSystem" },
                { "CLIENTXML", "ClientSettingsPath" },
                { "LICSTR", "LicenseServerConnectionString" },
                { "E", "EnableProUClient" },
                { "LOGOFF", "InstallStandaloneLogOffScript" },
                { "INSTALL_PROFILE", "InstallProfile" },
                { "INSTALL_PROFILE_SERVICE", "InstallProfile_BrisatecProfileService" },
                { "PDUSESVC", "MountProUServiceAccount" },
                { "PDUSESYS", "MountProULocalAccount" },
                { "S3CRED", "AmazonS3StorageCreds" },
                { "AZCRED", "PrimaryAzureStorageCreds" },
                { "AZCRED2", "SecondaryAzureStorageCreds" },
                { "GSCRED", "GoogleStorageCreds" },
                { "SECPATH", "SecondaryPaths" },
                { "XML_DEPLOY_VALUE", "InstallFlexApp_FlexAppSandboxInstall" },
            };

            // Whitespace kept, so an empty <value></value> is saved empty and not as an indented pair.
            var doc = new XmlDocument { PreserveWhitespace = true };
            // Load throws on malformed XML, and the caller's try block turns that into a
            // non-critical warning.
            doc.Load(configFile);

            // Tracks whether any node changed, so the file is rewritten only when at least one
            // property was applied.
            bool anySet = false;
            foreach (KeyValuePair<string, string> setting in settings)
            {
                string msiProperty = setting.Key;
                string settingName = setting.Value;
                // MSI returns an empty string for an unset property. Because blank or
                // whitespace-only values are skipped, an MSI property cannot clear a setting to
                // empty.
                string value = session[msiProperty];
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                // Locate this setting's <value> node by its name attribute; skip if the name
                // doesn't exist in the config.
                var valueNode = doc.SelectSingleNode($"/configuration/userSettings/BrisaTec.ProfileUnity.Client.Startup.Settings/setting[@name='{settingName}']/value");
                // The XPath matches only a value element under that exact userSettings section and
                // setting name. A setting missing from the config is logged and skipped, and the
                // other settings are still applied.
                if (valueNode == null)
                {
                    Utility.Log(msiSession, $"Setting '{settingName}' not found in config, cannot apply property {msiProperty}", MsiSession.InstallMessage.WARNING);
                    continue;
                }

                // Replace the element's inner text.
                valueNode.InnerText = value;
                // Example: with USERINI set and SYSINI unset, only UserINIPath's value text is
                // replaced and anySet becomes true.
                anySet = true;
                Utility.Log(msiSession, $"Applied MSI property {msiProperty} to setting {settingName}", MsiSession.InstallMessage.INFO);
            }

            if (anySet)
            {
                // Save writes the whole document back over the original file, keeping the
                // whitespace preserved at load time.
                doc.Save(configFile);
                Utility.Log(msiSession, $"Saved installer options to {configFile}", MsiSession.InstallMessage.INFO);
            }
            else
            {
                Utility.Log(msiSession, "No installer option properties set - config left unchanged", MsiSession.InstallMessage.INFO);
            }
        }

        /// <summary>
        /// Takes no action and always returns Success.
        /// </summary>
        [CustomAction]
        public static ActionResult CleanupExtractedFiles(Session session)
        {
            // Updater handles its own temp file cleanup.
            session.Log("CleanupExtractedFiles: skipped — updater handles its own cleanup");
            return ActionResult.Success;
        }

        /// <summary>
        /// Returns Failure only for a silent install without acceptance. Every other path returns
        /// Success, including an invalid SETUPEXEDIR and any exception.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckAndExtractEULA(Session session)
        {
            session.Log("Begin CheckAndExtractEULA");
            
            try
            {
                // The null fallback lets the Equals call below run without a null check.
                string acceptEula = session["ACCEPTEULA"] ?? string.Empty;
                string setupExeDir = session["SETUPEXEDIR"];
                string uiLevel = session["UILevel"];
                
                session.Log($"ACCEPTEULA: '{acceptEula}'");
                session.Log($"SETUPEXEDIR: '{setupExeDir}'");
                session.Log($"UILevel: '{uiLevel}'");

                // Check if SETUPEXEDIR is valid
                if (string.IsNullOrEmpty(setupExeDir) || !Directory.Exists(setupExeDir))
                {
                    session.Log($"SETUPEXEDIR is invalid or doesn't exist: {setupExeDir}");
                    return ActionResult.Success;
                }

                // Determine if this is a silent installation
                bool silentInstallation = (uiLevel == "2" || uiLevel == "3");

                // Check if EULA was accepted
                bool eulaAccepted = acceptEula.Equals("1", StringComparison.OrdinalIgnoreCase) || uiLevel == "5";

                // Example: UILevel 3 with ACCEPTEULA empty is not accepted and is silent. The
                // files are written, then Failure is returned. UILevel 5 alone counts as accepted.
                if (!eulaAccepted)
                {
                    session.Log("EULA not accepted - extracting embedded PDF");
                    
                    string eulaFilePath = Path.Combine(setupExeDir, "EULA.pdf");
                    
                    try
                    {
                        // The manifest resource name must match exactly. When the stream is null,
                        // every embedded name is logged to help spot a mismatch.
                        var assembly = Assembly.GetExecutingAssembly();
                        string resourceName = "BrisaTec.ProfileUnity.Client.CustomAction.EULA.pdf";
                        
                        session.Log($"Attempting to extract resource: {resourceName}");
                        
                        using (var stream = assembly.GetManifestResourceStream(resourceName))
                        {
                            if (stream != null)
                            {
                                // FileMode.Create overwrites any EULA.pdf already in the setup
                                // directory.
                                using (var fileStream = new FileStream(eulaFilePath, FileMode.Create, FileAccess.Write))
                                {
                                    stream.CopyTo(fileStream);
                                }
                                session.Log($"SUCCESS: EULA extracted to {eulaFilePath}");
                            }
                            else
                            {
                                session.Log("Available embedded resources:");
                                foreach (string resource in assembly.GetManifestResourceNames())
                                {
                                    session.Log($"  - {resource}");
                                }
                                session.Log($"WARNING: Resource {resourceName} not found");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An extraction failure is only logged, and the instruction file is still
                        // written afterwards.
                        session.Log($"WARNING: Failed to extract EULA: {ex.Message}");
                    }
                    
                    // Create instruction log
                    CreateInstructionLog(session, setupExeDir);
                    
                    // Block silent installation without EULA acceptance
                    if (silentInstallation)
                    {
                        session.Log("BLOCKING: Silent installation attempted without EULA acceptance");
                        // The record's format string becomes the text of the error dialog or log
                        // entry. Returning Failure afterwards stops the installation.
                        var errRecord = new Record();
                        errRecord.FormatString = "ProfileUnity installation requires EULA acceptance. Use ACCEPTEULA=1 parameter for silent installation. See EULA_REQUIRED.txt in the installer directory for details.";
                        session.Message(InstallMessage.Error, errRecord);
                        return ActionResult.Failure;
                    }
                }
                else
                {
                    session.Log("EULA accepted - proceeding with installation");
                    // Writes "1" back when acceptance came from UILevel 5 alone, so the property
                    // reads as accepted afterwards.
                    session["ACCEPTEULA"] = "1";
                }
                
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                session.Log($"ERROR in CheckAndExtractEULA: {ex.Message}");
                session.Log($"Stack trace: {ex.StackTrace}");
                // Errors are logged and swallowed, so a fault in this check does not stop the
                // installation.
                return ActionResult.Success;
            }
        }

        /// <summary>
        /// Writes EULA_REQUIRED.txt into the setup directory with a sample silent command line. Any
        /// failure is only logged.
        /// </summary>
        private static void CreateInstructionLog(Session session, string setupExeDir)
        {
            try
            {
                string instructionFile = Path.Combine(setupExeDir, "EULA_REQUIRED.txt");
                
                // OriginalDatabase holds the path of the MSI package being run. It is used for the
                // file name when no setup executable is found.
                string currentDatabase = session["OriginalDatabase"] ?? string.Empty;
                string installerName;
                string quietSwitch;
                
                string setupExePath = session["AI_SETUPEXEPATH"];
                // Example: if AI_SETUPEXEPATH names an existing setup.exe, the hint reads
                // "setup.exe /qn ACCEPTEULA="1"". Otherwise it uses the .msi file name with
                // /quiet.
                if (!string.IsNullOrEmpty(setupExePath) && File.Exists(setupExePath))
                {
                    installerName = Path.GetFileName(setupExePath);
                    quietSwitch = "/qn";
                }
                else
                {
                    installerName = Path.GetFileName(currentDatabase);
                    quietSwitch = "/quiet";
                }
                
                session.Log($"Installer name determined: {installerName}");
                session.Log($"Quiet switch: {quietSwitch}");
                
                // The timestamp uses local time. The doubled quotes in the verbatim string produce
                // literal quotes around the value 1.
                string logContent = $@"ProfileUnity Installation - End User License Agreement Acceptance Required
=====================================
Date/Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}
Installer Location: {setupExeDir}

The End User License Agreement (EULA) must be accepted.

For silent installation:
    {installerName} {quietSwitch} ACCEPTEULA=""1""

For GUI installation:
    Run installer normally and accept EULA

The EULA document (EULA.pdf) has been extracted to the installation directory for review.

For technical assistance, please visit: https://www.vendor.example/support
=====================================
";
                // WriteAllText replaces any earlier instruction file at the same path.
                File.WriteAllText(instructionFile, logContent);
                session.Log($"SUCCESS: Instruction log created at {instructionFile}");
            }
            catch (Exception ex)
            {
                session.Log($"WARNING: Failed to create log: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the directory property, logs an error and returns null when it is empty, and
        /// otherwise strips trailing backslashes. Example: "C:\Apps\Client\" becomes
        /// "C:\Apps\Client".
        /// </summary>
        private static string GetInstallDir(MsiSession msiSession)
        {
            string installDir = msiSession.UnderlyingSession["BrisatecClientInstaller_1_Dir"];

            if (string.IsNullOrEmpty(installDir))
            {
                Utility.Log(msiSession, "ERROR: BrisatecClientInstaller_1_Dir property not found!", MsiSession.InstallMessage.ERROR);
                return null;
            }

            // Normalize path by removing the trailing backslash
            installDir = installDir.TrimEnd('\\');
            
            return installDir;
        }
    }
}
