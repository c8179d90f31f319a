/*
 * Installs .NET Framework 4.5.2 from the source folder when it is missing and an install has been
 * requested. Deploy first reads the installed version from the registry. It then needs the
 * installer file and either a registry flag or a nodes.xml file in the source folder. Last, it
 * runs the installer quietly and maps the exit code to true or false. ReverseDeploy does nothing,
 * so an installed framework stays on the machine.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    using System;
    using System.IO;
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Refactor later.")]
    internal class DotNetFrameworkManager : IDotNetFrameworkManager
    {
        #region Constants and Fields

        /// <summary>
        /// The installer is looked for in SourcePathCalculated, not in the install destination.
        /// </summary>
        internal const string DotNetFrameworkInstaller = "NDP452-KB2901907-x86-x64-AllOS-ENU.exe";

        private readonly ICommandLineManager _commandLineManager;

        private readonly IConfigurationManager _configurationManager;

        private readonly ILogManager _logManager;

        private readonly IRegistryManager _registryManager;

        #endregion

        #region Constructors and Destructors

        public DotNetFrameworkManager(IRegistryManager registryManager, ICommandLineManager commandLineManager,
            IConfigurationManager configurationManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _commandLineManager = commandLineManager;
            _configurationManager = configurationManager;
            _logManager = logManager;
        }

        #endregion

        #region Implemented Interfaces

        #region IDotNetFrameworkManager

        [Log]
        public virtual bool Deploy()
        {
            // All four checks run before any decision is made. The order of the if blocks below
            // sets their precedence, so an installed framework returns true even when the
            // installer is missing.
            var installerFilePath = Path.Combine(_configurationManager.SourcePathCalculated, DotNetFrameworkInstaller);
            bool installerFileExists = File.Exists(installerFilePath);

            bool is452FrameworkInstalled = Is452FrameworkInstalled();

            // Only the exact string "1" requests an install. A missing value, "0" or " 1" does
            // not.
            bool registrySaysInstall = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "Auto_Install_DotNet") == "1";

            bool nodesXmlExists = File.Exists(Path.Combine(_configurationManager.SourcePathCalculated, "nodes.xml"));

            if (is452FrameworkInstalled)
            {
                _logManager.WriteDebug(".net framework is already installed, skipping");
                return true;
            }

            if (!installerFileExists)
            {
                _logManager.WriteWarning(".net framework installer is missing, skipping");
                return false;
            }

            // Either trigger on its own is enough to go ahead with the install.
            if (!registrySaysInstall && !nodesXmlExists)
            {
                _logManager.WriteDebug("neither registrySaysInstall nor nodesXmlExists for .net framework install, skipping");
                return false;
            }

            if (registrySaysInstall)
            {
                _logManager.WriteDebug("installing .net framework because registrySaysInstall");
            }

            if (nodesXmlExists)
            {
                _logManager.WriteDebug("installing .net framework because nodesXmlExists");
            }

            _logManager.WriteDebug("file: " + installerFilePath);
            _logManager.WriteDebug("args: /q /norestart");

            string outputString;
            string standardErrorString;
            // /q runs the installer with no UI and /norestart stops it from rebooting the machine.
            // Standard output is captured but only standard error is logged.
            int exitCode = _commandLineManager.Run(installerFilePath, "/q /norestart", out outputString, out standardErrorString);

            _logManager.WriteDebug("standardError: " + standardErrorString);

            // Stays false for every code that is not listed, including negative ones.
            bool result = false;

            switch (exitCode)
            {
                case 0:
                    //Installation completed successfully.
                    result = true;
                    _logManager.WriteDebug("Exit code 0: Installation completed successfully.");
                    break;
                case 1602:
                    //The user canceled installation.
                    _logManager.WriteWarning("Exit code 1602: The user canceled installation.");
                    break;
                case 1603:
                    //A fatal error occurred during installation.
                    _logManager.WriteWarning("Exit code 1603: A fatal error occurred during installation.");
                    break;
                case 1641:
                    //A restart is required to complete the installation. This message indicates success.
                    result = true;
                    _logManager.WriteDebug("Exit code 1641: A restart is required to complete the installation. This message indicates success.");
                    break;
                case 3010:
                    // A restart is required to complete the installation. This message indicates success.
                    result = true;
                    _logManager.WriteWarning("Exit code 3010: A restart is required to complete the installation. This message indicates success.");
                    break;
                case 5100:
                    //The user's computer does not meet system requirements.
                    _logManager.WriteWarning("Exit code 5100: The user's computer does not meet system requirements.");
                    break;
                default:
                    _logManager.WriteWarning("Exit code " + exitCode + ": unexpected exit code.");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Left empty on purpose, so uninstalling the client never removes the framework.
        /// </summary>
        public void ReverseDeploy()
        {
        }

        #endregion

        #endregion

        #region Methods

        private bool Is452FrameworkInstalled()
        {
            // A missing or empty Version under v4\Full counts as not installed.
            string theValue = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", @"Version");
            if (string.IsNullOrEmpty(theValue))
            {
                return false;
            }

            _logManager.WriteDebug(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full|Version: " + theValue);
            // For example, "4.5.51209" and "4.6.01055" pass, while "4.5.50938" and "4.0.30319"
            // fail.
            return IsVersionGreaterThanOrEqualTo(theValue, 4, 5, 51209);
        }
        
        static bool IsVersionGreaterThanOrEqualTo(string actualVersion, int expectedMajor, int expectedMinor, int expectedUpdate)
        {
            // Despite their name, these are the parts of the actual version string. Fewer than
            // three parts, as in "4.5", returns false. A fourth part, as in "4.5.51209.0", is
            // ignored.
            string[] expectedVersionComponents = actualVersion.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            if (expectedVersionComponents.Length < 3)
            {
                return false;
            }

            int actualMajor;
            // If a part fails to parse, TryParse leaves 0, so "4.x.1" is compared as 4.0.1.
            int.TryParse(expectedVersionComponents[0], out actualMajor);

            int actualMinor;
            int.TryParse(expectedVersionComponents[1], out actualMinor);

            int actualUpdate;
            int.TryParse(expectedVersionComponents[2], out actualUpdate);

            // Major, minor and update are compared in turn, and the first part that differs
            // decides the result. Equal versions count as meeting the minimum.
            if (actualMajor < expectedMajor)
            {
                return false;
            }

            if (actualMajor > expectedMajor)
            {
                return true;
            }

            // actualMajor == expectedMajor
            if (actualMinor < expectedMinor)
            {
                return false;
            }

            if (actualMinor > expectedMinor)
            {
                return true;
            }

            // actualMinor == expectedMinor
            if (actualUpdate < expectedUpdate)
            {
                return false;
            }

            if (actualUpdate > expectedUpdate)
            {
                return true;
            }

            // actualUpdate == expectedUpdate
            return true;
        }

        #endregion
    }
}
