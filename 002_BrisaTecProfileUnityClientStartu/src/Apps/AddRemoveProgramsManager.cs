/*
 * Registers the client in the Windows Add/Remove Programs list and removes it again on uninstall.
 * Deploy measures the install folder, reads the version from the executing assembly, and writes
 * the uninstall entry values under one registry key. ReverseDeploy deletes that key, writes a
 * batch script to the temp folder and starts it. The script stops the client's processes, removes
 * the install folder and deletes itself. Both methods take the install folder from the
 * configuration manager's DestinationPathCalculated.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
    using Microsoft.Win32;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Refactor later.")]
    internal class AddRemoveProgramsManager : IAddRemoveProgramsManager
    {
        #region Constants and Fields

        /// <summary>
        /// Deploy writes every value under this key, and ReverseDeploy removes the whole key tree
        /// at once.
        /// </summary>
        internal const string RegistryKeyName =
            @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\ProfileUnity Client";

        private readonly ICommandLineManager _commandLineManager;

        private readonly IConfigurationManager _configurationManager;

        private readonly ILogManager _logManager;

        private readonly IRegistryManager _registryManager;

        #endregion

        #region Constructors and Destructors

        public AddRemoveProgramsManager(IRegistryManager registryManager, ILogManager logManager,
            ICommandLineManager commandLineManager, IConfigurationManager configurationManager)
        {
            _registryManager = registryManager;
            _logManager = logManager;
            _commandLineManager = commandLineManager;
            _configurationManager = configurationManager;
        }

        #endregion

        #region Implemented Interfaces

        #region IAddRemoveProgramsManager

        [Log]
        public virtual void Deploy()
        {
            // The recursive byte total is integer-divided by 1024, so 2,500,000 bytes is stored as
            // 2441. If the folder does not exist, DirectoryInfo.GetFiles throws and no registry
            // value is written.
            long estimatedSizeInKilobytes = GetDirectorySize(new DirectoryInfo(_configurationManager.DestinationPathCalculated)) / 1024;
            // First() throws InvalidOperationException when the assembly carries no
            // AssemblyInformationalVersionAttribute, again before any value is written.
            var version = Assembly.GetExecutingAssembly().GetCustomAttributes(true).OfType<AssemblyInformationalVersionAttribute>().First().InformationalVersion;
            _registryManager.SetValue(RegistryKeyName, "Comments", "ProfileUnity Client", RegistryValueKind.String);
            // The ",0" suffix picks the first icon resource inside the executable.
            _registryManager.SetValue(RegistryKeyName, "DisplayIcon", Path.Combine(_configurationManager.DestinationPathCalculated, @"Elevation\brisatec_elevation_service.exe") + ",0", RegistryValueKind.String);
            _registryManager.SetValue(RegistryKeyName, "DisplayName", "ProfileUnity Client", RegistryValueKind.String);
            _registryManager.SetValue(RegistryKeyName, "DisplayVersion", version, RegistryValueKind.String);
            _registryManager.SetValue(RegistryKeyName, "EstimatedSize", estimatedSizeInKilobytes, RegistryValueKind.DWord);
            // NoModify and NoRepair set to 1 hide the Modify and Repair options for this entry,
            // leaving only uninstall.
            _registryManager.SetValue(RegistryKeyName, "NoModify", 1, RegistryValueKind.DWord);
            _registryManager.SetValue(RegistryKeyName, "NoRepair", 1, RegistryValueKind.DWord);
            _registryManager.SetValue(RegistryKeyName, "Publisher", "Renvetor Labs", RegistryValueKind.String);
            // The executable path is quoted so that spaces in the install folder do not split the
            // command before the /Uninstall argument.
            _registryManager.SetValue(RegistryKeyName, "UninstallString", "\"" + Path.Combine(_configurationManager.DestinationPathCalculated, @"Client.NET\BrisaTec.ProfileUnity.Client.Startup.exe") + "\" /Uninstall", RegistryValueKind.String);
        }

        [Log]
        public virtual void ReverseDeploy()
        {
            _logManager.WriteDebug("removing registry entries...");
            _registryManager.DeleteSubKeyTree(RegistryKeyName);

            // If TEMP is unset, the empty fallback makes Path.Combine return just the file name,
            // so the script lands in the current directory.
            var cleanupBatPath = Path.Combine(System.Environment.GetEnvironmentVariable("temp") ?? "", "prouclientcleanup.bat");
            // A leftover script from an earlier uninstall is removed before the new one is
            // written.
            if (File.Exists(cleanupBatPath))
            {
                File.Delete(cleanupBatPath);
            }

            var outputText = BuildCleanupBat(_configurationManager.DestinationPathCalculated);
            _logManager.WriteDebug("writing " + cleanupBatPath);
            File.WriteAllText(cleanupBatPath, outputText);
            // Started without waiting so that this process can exit. The script's delay and its
            // TASKKILL of this exe free the folder before RMDIR runs.
            _commandLineManager.RunAsync(cleanupBatPath, "");
        }

        #endregion

        #endregion

        #region Methods

        private static string BuildCleanupBat(string destinationFolder)
        {
            var textBuilder = new StringBuilder();
            // Percent signs are doubled so cmd reads them literally in the batch file instead of
            // expanding them as variables. A null folder becomes an empty string, which gives
            // RMDIR an empty quoted path.
            var escapedDestinationFolder = (destinationFolder ?? string.Empty).Replace("%", "%%");

            textBuilder.AppendLine("@ECHO OFF");
            textBuilder.AppendLine("SETLOCAL");
            // Four echo requests to the loopback address take about three seconds, which gives the
            // starting process time to exit first.
            textBuilder.AppendLine("PING -n 4 127.0.0.1 > NUL");
            textBuilder.AppendLine("TASKKILL /F /IM brisatec_userapp_trigger64.exe");
            textBuilder.AppendLine("TASKKILL /F /IM brisatec_userapp_trigger.exe");
            textBuilder.AppendLine("TASKKILL /F /IM vhd.exe");
            textBuilder.AppendLine("TASKKILL /F /IM BrisaTec.ProfileUnity.Client.Startup.exe");
            textBuilder.AppendLine("RMDIR /s /q \"" + escapedDestinationFolder + "\"");
            // %~f0 expands to the script's own full path, so the script deletes itself as its last
            // step.
            textBuilder.AppendLine("DEL \"%~f0\"");

            return textBuilder.ToString();
        }

        private long GetDirectorySize(DirectoryInfo directoryInfo)
        {
            // Sums file lengths at this level and recurses into every subdirectory. An unreadable
            // subfolder throws and stops Deploy.
            return directoryInfo.GetFiles().Sum(fi => fi.Length) + directoryInfo.GetDirectories().Sum(di => GetDirectorySize(di));
        }

        #endregion
    }
}
