/*
 * Enables the Windows Sandbox optional feature through dism.exe when configuration asks for it,
 * after a chain of gates and WMI-based system checks. Install is the entry point: it checks the
 * install flag, server edition, elevation and current feature state, then calls
 * ValidateSystemRequirements, which runs every check and gathers errors and warnings into one
 * SystemValidationResult. Only a valid result leads to EnableUsingSCM, which runs DISM through the
 * injected command-line manager and turns its exit code into log messages. The checks query WMI
 * classes such as Win32_OperatingSystem, Win32_ComputerSystem, Win32_DeviceGuard,
 * Win32_OptionalFeature and Win32_Service, and most of them catch their own exceptions and report
 * through the log or the result. Uninstall does nothing.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    /// <summary>
    /// Handles Windows Sandbox enablement during FlexApp initialization for disposable VM support
    /// </summary>
    internal class FlexAppSandboxInstall : IFlexAppSandboxInstall
    {
        private readonly ILogManager _logManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly BrisaTec.ProfileUnity.Client.Framework.Sys.Shell.ICommandLineManager _commandLineManager;
        /// <summary>
        /// Read once in the constructor, so the flag in effect for this instance is fixed at
        /// construction time.
        /// </summary>
        private readonly InstallFlag _installFlag;
        
        
        public FlexAppSandboxInstall(ILogManager logManager, IConfigurationManager configurationManager,
            BrisaTec.ProfileUnity.Client.Framework.Sys.Shell.ICommandLineManager commandLineManager)
        {

            _configurationManager = configurationManager;
            _logManager = logManager;
            _commandLineManager = commandLineManager;
            // The flag is taken from configuration here and nowhere else; Install compares it with
            // AtLeast on every call.
            _installFlag = configurationManager.InstallFlexApp_FlexAppSandboxInstall;
        }

        /// <summary>
        /// Runs the gates in a fixed order and stops at the first that fails: flag, server edition,
        /// elevation, already-enabled state, system validation, then DISM. Only the steps from the
        /// feature-state check onward sit inside the try, so an exception from the earlier checks
        /// is not caught by it.
        /// </summary>
        [Log]
        public virtual void Install()
        {
            // Any flag value for which AtLeast(InstallFlag.Install) is false ends the call with
            // only a debug line, before any WMI query or elevation check runs.
            if (!_installFlag.AtLeast(InstallFlag.Install))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }
            
            // Check if running on Windows Server - Sandbox is not supported
            if (IsWindowsServer())
            {
                // The server check runs before the elevation check, so a server edition is
                // reported at error level even when the process is not elevated.
                _logManager.WriteError("Windows Sandbox is not supported on Windows Server editions.");
                _logManager.WriteError("This feature is only available on Windows 11 Pro, Enterprise, or Education.");
                return;
            }
            
            // Check if running as administrator
            if (!IsRunningAsAdministrator())
            {
                // Missing elevation is reported at debug level only, unlike the server case, and
                // the method returns without touching DISM.
                _logManager.WriteDebug("This application must be run as Administrator to enable Windows Sandbox.");
                _logManager.WriteDebug("Please restart the application with administrator privileges.");
                return;
            }

            try
            {
                _logManager.WriteDebug("Checking Windows Sandbox status...");
                
                // Check if Windows Sandbox is already enabled
                if (IsWindowsSandboxEnabled())
                {
                    // Already enabled means validation and DISM are skipped.
                    // IsWindowsSandboxEnabled returns false when its WMI query fails, so a query
                    // error leads on to validation rather than stopping here.
                    _logManager.WriteDebug("Windows Sandbox is already enabled.");
                    return;
                }
                
                // Validate system requirements before attempting installation
                var validationResult = ValidateSystemRequirements();
                // Any single failed check blocks installation. Because ValidateSystemRequirements
                // runs all checks rather than stopping at the first failure, every error found is
                // listed here together.
                if (!validationResult.IsValid)
                {
                    _logManager.WriteError("System requirements validation failed:");
                    foreach (var issue in validationResult.Errors)
                    {
                        _logManager.WriteError($"  ✗ {issue}");
                    }
                    _logManager.WriteError("Cannot proceed with Windows Sandbox installation.");
                    _logManager.WriteError("Installing anyway would result in boot-time rollback and system instability.");
                    return;
                }
                
                // Log any warnings but continue
                if (validationResult.Warnings.Any())
                {
                    // Warnings never block installation; they only add debug lines before DISM
                    // runs.
                    _logManager.WriteDebug("System validation warnings:");
                    foreach (var warning in validationResult.Warnings)
                    {
                        _logManager.WriteDebug($"  ⚠ {warning}");
                    }
                }
                
                _logManager.WriteDebug("✓ System requirements validated successfully.");
                _logManager.WriteDebug("Enabling Windows Sandbox...");
                
                // Enable Windows Sandbox feature
                EnableUsingSCM();
                
                // EnableUsingSCM catches its own exceptions and reports DISM failures only in the
                // log, so these lines are written after every call that returns, whatever the DISM
                // exit code was.
                _logManager.WriteDebug("Windows Sandbox has been enabled successfully.");
                _logManager.WriteDebug("A system restart may be required for the changes to take effect.");
            }
            catch (Exception ex)
            {
                // Catches exceptions from the feature-state check, validation or logging; only the
                // message is logged, at error level.
                _logManager.WriteError($"Error enabling Windows Sandbox: {ex.Message}");
            }
        }

        [Log]
        public virtual void Uninstall()
        {
        }

        /// <summary>
        /// Runs DISM once and reports the outcome only through the log; nothing is returned or
        /// thrown to the caller. /all also enables any parent features the Sandbox feature depends
        /// on, and /norestart keeps DISM from rebooting the machine.
        /// </summary>
        [Log]
        protected virtual void EnableUsingSCM()
        {
            try
            {
                string arguments = "/online /enable-feature /featurename:Containers-DisposableClientVM /all /norestart";
                string dismOutput;
                string dismErrors;
                
                _logManager.WriteDebug($"Starting DISM command execution...");
                _logManager.WriteDebug($"DISM command: dism.exe {arguments}");
                
                var stopwatch = Stopwatch.StartNew();
                // Run returns the process exit code and fills the captured standard output and
                // standard error through the out parameters; the stopwatch brackets only this
                // call.
                var exitCode = _commandLineManager.Run("dism.exe", arguments, out dismOutput, out dismErrors);
                stopwatch.Stop();
                
                _logManager.WriteDebug($"DISM process completed in {stopwatch.ElapsedMilliseconds / 1000.0:F1} seconds");
                
                // The signed exit code is reinterpreted as unsigned so HRESULT-style values can
                // match the hex case labels. For example, an exit code of -2147024891 becomes
                // 0x80070005.
                uint uResult = (uint)exitCode;

                // Logs the code both as a signed decimal and as eight hex digits, so either form
                // can be searched for.
                _logManager.WriteDebug($"DISM exit code: {exitCode} (0x{uResult:X8})");
                
                // Log DISM output for troubleshooting
                if (!string.IsNullOrEmpty(dismOutput))
                {
                    // Clean DISM output by removing ANSI progress bar characters
                    string cleanOutput = CleanDismOutput(dismOutput);
                    // Only non-empty output is cleaned and logged; standard error is logged below
                    // after a plain Trim without filtering.
                    _logManager.WriteDebug($"DISM Output: {cleanOutput}");
                }
                
                if (!string.IsNullOrEmpty(dismErrors))
                {
                    _logManager.WriteDebug($"DISM Error: {dismErrors.Trim()}");
                }

                // Only 0 and 3010 are treated as success; each other listed code logs a specific
                // hint, and any unlisted code falls to default, which logs the raw code and the
                // error text.
                switch (uResult)
                {
                    case 0:
                        _logManager.WriteDebug("DISM command executed successfully");
                        _logManager.WriteDebug("Windows Sandbox feature enabled successfully");
                        break;
                    case 0x80004000:
                    // Two different codes share one message here, so the log alone does not show
                    // which of the two DISM returned.
                    case 0x80070002: // ERROR_FILE_NOT_FOUND
                        _logManager.WriteError("Windows Sandbox feature not supported or files missing");
                        _logManager.WriteError("May not be supported in this virtualized environment");
                        break;
                    case 0x800706D9:
                        _logManager.WriteError("Windows services communication error");
                        _logManager.WriteError("Try restarting Windows Management Instrumentation service");
                        break;
                    case 0x80070005: // E_ACCESSDENIED
                        _logManager.WriteError("Access denied - ensure running as Administrator");
                        break;
                    case 0x800F0907:
                        _logManager.WriteError("Windows Sandbox feature package not found or corrupted");
                        _logManager.WriteError("Try running Windows Update or 'sfc /scannow' to repair system files");
                        break;
                    case 0x800F0906:
                        _logManager.WriteError("Windows Sandbox feature not available on this Windows edition");
                        _logManager.WriteError("Requires Windows 11 Pro, Enterprise, or Education edition");
                        break;
                    case 0x800F081F: // CBS_E_SOURCE_MISSING
                        _logManager.WriteError("DISM cannot locate required source files");
                        _logManager.WriteError("May need Windows installation media or online repair");
                        break;
                    case 0x80070032: // ERROR_NOT_SUPPORTED
                        _logManager.WriteError("Windows Sandbox not supported on this system configuration");
                        _logManager.WriteError("Nested virtualization may not be available or properly configured");
                        break;
                    case 0x800F0950:
                        _logManager.WriteError("Windows Sandbox requires virtualization support");
                        _logManager.WriteError("Enable VT-x/AMD-V in BIOS and ensure nested virtualization is configured");
                        break;
                    // 3010 is decimal, unlike the hex labels above. It is the standard Windows
                    // "success, reboot required" code and is logged at debug level as a success.
                    case 3010:
                        _logManager.WriteDebug("DISM command executed successfully");
                        _logManager.WriteDebug("Windows Sandbox feature enabled - restart required to complete installation");
                        break;
                    default:
                        // Unlisted codes are the only case that repeats the standard error text at
                        // error level; the listed failure cases leave it at the debug line above.
                        _logManager.WriteError($"DISM command failed with exit code: {exitCode} (0x{uResult:X8})");
                        if (!string.IsNullOrEmpty(dismErrors))
                        {
                            _logManager.WriteError($"Error details: {dismErrors}");
                        }
                        break;
                }

                // Any code other than the two success values, listed or not, also gets these
                // generic troubleshooting lines.
                if (uResult != 0 && uResult != 3010)
                {
                    // Provide additional troubleshooting information
                    _logManager.WriteDebug("Troubleshooting information:");
                    _logManager.WriteDebug("  Check DISM log: C:\\Windows\\Logs\\DISM\\dism.log");
                    _logManager.WriteDebug("  Verify virtualization is enabled in host system BIOS");
                    _logManager.WriteDebug("  Ensure nested virtualization is configured in hypervisor settings");
                    
                    // Check if this is a server edition and provide appropriate guidance
                    if (IsWindowsServer())
                    {
                        _logManager.WriteError("Note: Windows Sandbox is not supported on Windows Server editions.");
                        _logManager.WriteError("Consider using Hyper-V VMs or Windows containers instead for isolation.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures to start or run the process as well as logging errors: the
                // message goes to error level and the full exception text, with stack trace, to
                // debug level.
                _logManager.WriteError($"Error executing DISM command: {ex.Message}");
                _logManager.WriteDebug($"Exception details: {ex}");
            }
        }

        /// <summary>
        /// Validates system requirements for Windows Sandbox installation to prevent boot-time failures
        /// </summary>
        protected virtual SystemValidationResult ValidateSystemRequirements()
        {
            _logManager.WriteDebug("=== Validating system requirements for Windows Sandbox ===");

            // Starts as valid, and each of the five gating checks can only clear the flag, never
            // set it. All checks run even after a failure, so the result carries every error
            // found.
            var result = new SystemValidationResult { IsValid = true };

            // 1. Check Windows edition - Sandbox only works on Pro/Enterprise/Education
            if (!ValidateWindowsEdition(result))
            {
                result.IsValid = false;
            }

            // 2. Check Windows version - requires build 26100 (Win11 24H2) or later
            if (!ValidateWindowsVersion(result))
            {
                result.IsValid = false;
            }

            // 3. Hardware virtualization is confirmed by ValidateDeviceGuardVirtualization
            if (!ValidateDeviceGuardVirtualization(result))
            {
                result.IsValid = false;
            }

            // 4. Check memory requirements (4GB minimum, 8GB recommended)
            if (!ValidateMemoryRequirements(result))
            {
                result.IsValid = false;
            }

            // 5. Check available disk space for sandbox image (~1GB minimum)
            if (!ValidateDiskSpace(result))
            {
                result.IsValid = false;
            }

            // 6. Check for potential conflicting hypervisors
            ValidateHyperVCompatibility(result);

            _logManager.WriteDebug("=== System requirements validation completed ===");
            return result;
        }

        /// <summary>
        /// Decides from the Caption of the Win32_OperatingSystem instances. A caption containing
        /// "home" in any letter case is rejected first, even if it also contains an accepted word.
        /// Otherwise "Pro", "Enterprise" or "Education" must match with exact case. A caption
        /// matching neither moves on to the next instance, and if none decides, an error is added.
        /// </summary>
        protected virtual bool ValidateWindowsEdition(SystemValidationResult result)
        {
            _logManager.WriteDebug("--- Windows Edition Validation ---");

            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject os in searcher.Get())
                {
                    var caption = os["Caption"]?.ToString();
                    _logManager.WriteDebug($"Windows Edition: {caption}");

                    // The lowercase comparison makes "Home" and "HOME" both match, while the
                    // accepted words below are compared case-sensitively.
                    if (caption.ToLower().Contains("home"))
                    {
                        result.AddError("Windows Home edition does not support Windows Sandbox. Requires Pro, Enterprise, or Education");
                        return false;
                    }

                    if (caption.Contains("Pro") || caption.Contains("Enterprise") || caption.Contains("Education"))
                    {
                        _logManager.WriteDebug("✓ Windows edition supports Windows Sandbox");
                        return true;
                    }
                }

                result.AddError("Unable to determine Windows edition compatibility");
                return false;
            }
            catch (Exception ex)
            {
                result.AddError($"Error validating Windows edition: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Parses the BuildNumber string of the first instance that parses as an integer and
        /// compares it with 26100. For example, "22631" parses to 22631, which is below 26100, so
        /// an error is added and false returned. An unparsable value skips that instance; if no
        /// instance parses, the "unable to determine" error is added.
        /// </summary>
        protected virtual bool ValidateWindowsVersion(SystemValidationResult result)
        {
            _logManager.WriteDebug("--- Windows Version Validation ---");

            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject os in searcher.Get())
                {
                    var buildNumber = os["BuildNumber"]?.ToString();
                    _logManager.WriteDebug($"Build Number: {buildNumber}");

                    // Windows Sandbox requires Windows 11 24H2 (build 26100) or later
                    if (int.TryParse(buildNumber, out var build))
                    {
                        if (build >= 26100)
                        {
                            _logManager.WriteDebug($"✓ Build {build} meets minimum requirement (26100+ / Windows 11 24H2)");
                            return true;
                        }

                        result.AddError($"Build {buildNumber} is too old. Requires Windows 11 24H2 (build 26100) or later");
                        return false;
                    }
                }

                result.AddError("Unable to determine Windows build version");
                return false;
            }
            catch (Exception ex)
            {
                result.AddError($"Error validating Windows version: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Checks hardware virtualization through the root\Microsoft\Windows\DeviceGuard WMI namespace.
        /// Virtualization is confirmed only when AvailableSecurityProperties contains the value 1.
        /// </summary>
        protected virtual bool ValidateDeviceGuardVirtualization(SystemValidationResult result)
        {
            _logManager.WriteDebug("--- Hardware Virtualization Check (Win32_DeviceGuard) ---");

            try
            {
                // "\\." names the local machine, so the query runs against this computer's
                // DeviceGuard namespace only.
                var scope = new ManagementScope(@"\\.\root\Microsoft\Windows\DeviceGuard");
                var objectQuery = new ObjectQuery("SELECT AvailableSecurityProperties FROM Win32_DeviceGuard");
                using var searcher = new ManagementObjectSearcher(scope, objectQuery);

                // Only the first returned instance is examined, because each branch inside the
                // loop returns.
                foreach (ManagementObject deviceGuard in searcher.Get())
                {
                    var rawarray = deviceGuard["AvailableSecurityProperties"];

                    if (rawarray == null)
                    {
                        _logManager.WriteDebug("AvailableSecurityProperties is null");
                        result.AddError("Win32_DeviceGuard returned no security properties; hardware virtualization cannot be confirmed");
                        return false;
                    }

                    // The property is cast directly to an array of unsigned integers; each value
                    // in it is logged before the check.
                    var flags = (uint[])rawarray;
                    var flagsText = string.Join(", ", flags);
                    _logManager.WriteDebug($"AvailableSecurityProperties: [{flagsText}]");

                    if (flags.Contains(1u)) // 1 = HypervisorPresent → VT-x/AMD-V confirmed
                    {
                        _logManager.WriteDebug("Hypervisor support is available (value 1 present)");
                        return true;
                    }

                    // Values other than 1 in the array do not count, so an array such as [2, 3]
                    // still fails this check.
                    result.AddError("Hardware virtualization (hypervisor support) is not available on this system. Enable VT-x/AMD-V in BIOS/UEFI or enable 'Expose hardware assisted virtualization' in the VM CPU settings");
                    return false;
                }

                // WMI query returned no instances — unable to confirm
                result.AddError("Win32_DeviceGuard WMI query returned no instances; unable to confirm hardware virtualization");
                return false;
            }
            catch (Exception ex)
            {
                _logManager.WriteDebug($"Error querying Win32_DeviceGuard: {ex.Message}");
                result.AddError($"Unable to verify hardware virtualization via Win32_DeviceGuard: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reads TotalPhysicalMemory of the first Win32_ComputerSystem instance, converts bytes to
        /// binary gigabytes and rounds before comparing. Below 4 after rounding is an error; from 4
        /// up to below 8 passes with a warning; 8 or more passes silently.
        /// </summary>
        protected virtual bool ValidateMemoryRequirements(SystemValidationResult result)
        {
            _logManager.WriteDebug("--- Memory Requirements Validation ---");

            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                foreach (ManagementObject computerSystem in searcher.Get())
                {
                    var totalMemoryBytes = (ulong)(computerSystem["TotalPhysicalMemory"] ?? 0);
                    // Divides by 2^30. For example, 8,588,000,000 bytes gives about 7.998, which
                    // rounds to 8, so no warning is added.
                    var totalMemoryGB = totalMemoryBytes / (1024.0 * 1024.0 * 1024.0);
                    
                    // Round to nearest for binary gigabyte compatibility (7.998996 → 8)
                    var roundedMemoryGB = Math.Round(totalMemoryGB);
                    _logManager.WriteDebug($"Total Physical Memory: {totalMemoryGB:F2} GB (rounded: {roundedMemoryGB:F0} GB)");

                    // Windows Sandbox requires minimum 4GB RAM (recommend 8GB+)
                    if (roundedMemoryGB >= 4.0)
                    {
                        _logManager.WriteDebug("✓ Memory meets minimum requirement (4GB+)");
                        
                        if (roundedMemoryGB < 8.0)
                        {
                            // The warning shows the unrounded figure to one decimal, so it can
                            // show a value below 4 even though the check passed.
                            result.AddWarning($"Memory ({totalMemoryGB:F1}GB) meets minimum but recommended is 8GB+");
                        }
                        return true;
                    }

                    result.AddError($"Insufficient memory ({totalMemoryGB:F1}GB). Windows Sandbox requires at least 4GB RAM");
                    return false;
                }

                result.AddError("Unable to determine system memory");
                return false;
            }
            catch (Exception ex)
            {
                result.AddError($"Error validating memory requirements: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Checks free space on the drive that holds the system directory. AvailableFreeSpace is
        /// the space available to the current user, which can be less than the drive's total free
        /// space when quotas apply.
        /// </summary>
        protected virtual bool ValidateDiskSpace(SystemValidationResult result)
        {
            _logManager.WriteDebug("--- Disk Space Validation ---");

            try
            {
                var systemDrive = new DriveInfo(Environment.SystemDirectory);
                // Bytes are divided by 2^30, so the 1.0 threshold means one binary gigabyte. For
                // example, 858,993,459 bytes gives 0.80, which fails.
                var availableGB = systemDrive.AvailableFreeSpace / (1024.0 * 1024.0 * 1024.0);

                _logManager.WriteDebug($"Available space on {systemDrive.Name}: {availableGB:F2} GB");

                // Windows Sandbox requires approximately 1GB free space for sandbox image and VM operations
                if (availableGB >= 1.0)
                {
                    _logManager.WriteDebug("✓ Disk space meets requirement (1GB+ free)");
                    return true;
                }

                result.AddError($"Insufficient disk space ({availableGB:F1}GB free). Need at least 1GB free space");
                return false;
            }
            catch (Exception ex)
            {
                result.AddError($"Error validating disk space: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Runs three diagnostic helpers in sequence; each catches its own exceptions and can add
        /// only warnings, so a failure in one does not stop the others.
        /// </summary>
        protected virtual void ValidateHyperVCompatibility(SystemValidationResult result)
        {
            _logManager.WriteDebug("--- Hyper-V Compatibility Check ---");

            LogHypervisorPresence(result);
            LogHyperVFeatureState(result);
            LogHyperVServiceState(result);
        }

        /// <summary>
        /// Adds a warning for each computer-system instance reporting no hypervisor. The
        /// per-processor VirtualizationFirmwareEnabled values are only logged and never affect the
        /// result. A missing value counts as false in both loops.
        /// </summary>
        private void LogHypervisorPresence(SystemValidationResult result)
        {
            try
            {
                _logManager.WriteDebug("[Are we inside a VM?]");

                using var searcher = new ManagementObjectSearcher("SELECT HypervisorPresent FROM Win32_ComputerSystem");
                foreach (ManagementObject cs in searcher.Get())
                {
                    var present = (bool)(cs["HypervisorPresent"] ?? false);
                    _logManager.WriteDebug($"  Hypervisor detected: {present}");

                    if (!present)
                    {
                        result.AddWarning("Hypervisor not detected - virtualization may need to be enabled in BIOS/UEFI");
                    }
                }

                using var searcher2 = new ManagementObjectSearcher("SELECT VirtualizationFirmwareEnabled FROM Win32_Processor");
                foreach (ManagementObject proc in searcher2.Get())
                {
                    var enabled = (bool)(proc["VirtualizationFirmwareEnabled"] ?? false);
                    _logManager.WriteDebug($"  VirtualizationFirmwareEnabled: {enabled}");
                }
            }
            catch (Exception ex)
            {
                result.AddWarning($"Unable to check hypervisor presence: {ex.Message}");
            }
        }

        /// <summary>
        /// Counts the optional features whose name contains "Hyper-V" by InstallState: 1 is
        /// enabled, 2 disabled, 3 absent, anything else unknown. Absent and unknown features count
        /// only toward the total, so 5 found with 3 enabled, 1 disabled and 1 absent logs "5 found,
        /// 3 enabled, 1 disabled".
        /// </summary>
        private void LogHyperVFeatureState(SystemValidationResult result)
        {
            try
            {
                _logManager.WriteDebug("[Hyper-V Windows feature state]");
                var total = 0;
                var enabled = 0;
                var disabled = 0;

                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OptionalFeature WHERE Name LIKE '%Hyper-V%'"))
                {
                    foreach (ManagementObject feature in searcher.Get())
                    {
                        total++;
                        var name = feature["Name"]?.ToString();
                        var installState = (uint)(feature["InstallState"] ?? 0);
                        string stateName;
                        switch (installState)
                        {
                            case 1:
                                stateName = "Enabled";
                                enabled++;
                                break;
                            case 2:
                                stateName = "Disabled";
                                disabled++;
                                break;
                            case 3:
                                stateName = "Absent";
                                break;
                            default:
                                stateName = "Unknown";
                                break;
                        }
                        _logManager.WriteDebug($"  {name}: {stateName}");
                    }
                }

                // Finding no matching features is a warning, while the service check below treats
                // an empty result as a debug line only.
                if (total == 0)
                {
                    result.AddWarning("No Hyper-V Windows features found on this system");
                }
                else
                {
                    _logManager.WriteDebug($"  Summary: {total} found, {enabled} enabled, {disabled} disabled");
                }
            }
            catch (Exception ex)
            {
                result.AddWarning($"Unable to check Hyper-V feature state: {ex.Message}");
            }
        }

        /// <summary>
        /// Lists services matching the Hyper-V or Sandbox display names or the vmms or vmcompute
        /// names and counts them by effective state. A Disabled start mode wins over the reported
        /// State; otherwise "Running" counts as running, and every other state, including a missing
        /// one, counts as stopped.
        /// </summary>
        private void LogHyperVServiceState(SystemValidationResult result)
        {
            try
            {
                _logManager.WriteDebug("[Hyper-V service state]");
                var total = 0;
                var running = 0;
                var stopped = 0;
                var disabled = 0;

                using var searcher = new ManagementObjectSearcher(
                    "SELECT Name, DisplayName, State, StartMode FROM Win32_Service " +
                    "WHERE DisplayName LIKE '%Hyper-V%' OR DisplayName LIKE '%Sandbox%' " +
                    "OR Name LIKE '%vmms%' OR Name LIKE '%vmcompute%'");

                foreach (ManagementObject svc in searcher.Get())
                {
                    total++;
                    var name = svc["Name"]?.ToString();
                    var displayName = svc["DisplayName"]?.ToString();
                    var state = svc["State"]?.ToString();
                    var startMode = svc["StartMode"]?.ToString();

                    var effectiveState = state;
                    if (string.Equals(startMode, "Disabled", StringComparison.OrdinalIgnoreCase))
                    {
                        // The logged state is replaced with "Disabled" so the log line agrees with
                        // the counter, even if the service reports a State such as Stopped.
                        effectiveState = "Disabled";
                        disabled++;
                    }
                    else if (string.Equals(state, "Running", StringComparison.OrdinalIgnoreCase))
                    {
                        running++;
                    }
                    else
                    {
                        stopped++;
                    }

                    _logManager.WriteDebug($"  {name} ({displayName}): {effectiveState}");
                }

                if (total == 0)
                {
                    _logManager.WriteDebug("  No Hyper-V services found on this system");
                }
                else
                {
                    _logManager.WriteDebug($"  Summary: {running} running, {stopped} stopped, {disabled} disabled");
                }
            }
            catch (Exception ex)
            {
                result.AddWarning($"Unable to check Hyper-V service state: {ex.Message}");
            }
        }

        /// <summary>
        /// Detects if the current Windows installation is Windows Server edition
        /// </summary>
        protected virtual bool IsWindowsServer()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        var caption = os["Caption"]?.ToString()?.ToLower() ?? "";
                        return caption.Contains("server");
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError($"Error detecting Windows edition: {ex.Message}");
            }
            return false;
        }
        
        /// <summary>
        /// Checks if Windows Sandbox (Containers-DisposableClientVM) is already enabled
        /// </summary>
        protected bool IsWindowsSandboxEnabled()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OptionalFeature WHERE Name='Containers-DisposableClientVM'"))
                {
                    foreach (ManagementObject feature in searcher.Get())
                    {
                        var state = (uint)feature["InstallState"];
                        return state == 1; // 1 = Enabled
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError($"Error checking Windows Sandbox status: {ex.Message}");
            }
            return false;
        }
       
        
        /// <summary>
        /// Cleans DISM output by removing ANSI progress bar characters for cleaner logging
        /// </summary>
        protected virtual string CleanDismOutput(string rawOutput)
        {
            // Null or empty input is returned unchanged, so the caller's IsNullOrEmpty guard and
            // this one agree.
            if (string.IsNullOrEmpty(rawOutput))
                return rawOutput;
                
            var lines = rawOutput.Split('\n');
            var cleanLines = new System.Collections.Generic.List<string>();
            var inProgressBar = false;
            
            foreach (var line in lines)
            {
                // Splitting on '\n' leaves a trailing '\r' on CRLF lines; Trim removes it along
                // with other surrounding whitespace.
                var cleanLine = line.Trim();
                
                // Skip empty lines
                if (string.IsNullOrEmpty(cleanLine))
                    continue;
                    
                // Keep the "Enabling feature(s)" line and start skipping progress indicators
                if (cleanLine.Contains("Enabling feature(s)"))
                {
                    cleanLines.Add(cleanLine);
                    inProgressBar = true;
                    continue;
                }
                
                // Skip progress bar lines (lines containing [ and %)
                if (inProgressBar && cleanLine.Contains("[") && cleanLine.Contains("%"))
                {
                    // This is a progress bar update, skip it
                    continue;
                }
                
                // Check if we're no longer in a progress bar sequence
                if (inProgressBar && (cleanLine.Contains("The operation completed") || 
                                    cleanLine.Contains("Error:") || 
                                    cleanLine.Contains("Warning:")))
                {
                    inProgressBar = false;
                    cleanLines.Add(cleanLine);
                    continue;
                }
                
                // Add meaningful output
                if (!inProgressBar)
                {
                    // Lines that reach here while the flag is still set, without progress-bar or
                    // ending markers, are dropped along with the progress bars.
                    cleanLines.Add(cleanLine);
                }
            }
            
            var result = string.Join("\n", cleanLines);
            
            // If we filtered out progress bars, let's add a note
            if (rawOutput.Contains("[") && rawOutput.Contains("%") && result.Contains("Enabling feature(s)"))
            {
                // Replace the "Enabling feature(s)" line with a complete message
                result = result.Replace("Enabling feature(s)", "Enabling feature(s) [Progress bars removed for brevity]");
            }
            
            return result.Trim();
        }
        
        /// <summary>
        /// Checks if the current process is running with administrator privileges
        /// </summary>
        protected bool IsRunningAsAdministrator()
        {
            // Tests the current process token for the built-in Administrators role. Under UAC, a
            // token that has not been elevated returns false even for an administrator account.
            // Unlike the WMI checks, this method does not catch exceptions.
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
