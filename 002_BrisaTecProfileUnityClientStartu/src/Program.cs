/*
 * Entry point of the client startup tool. It pushes its console window to the bottom of the
 * z-order, copies recognised command-line switches into the shared settings store, and then
 * replaces any version settings still at their default with the assembly's informational version.
 * Only after the settings are final does it build the dependency-injection kernel and run the
 * startup manager's Deploy, or ReverseDeploy when the Uninstall setting is set, so every component
 * that reads the settings sees the switch values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.IoC;
using BrisaTec.ProfileUnity.Client.Startup.Properties;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.Startup
{
    class Program
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]

        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// These SetWindowPos flags keep the window's position and size and do not activate it, so
        /// only its z-order changes.
        /// </summary>
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOSIZE = 1;
        /// <summary>
        /// Handle value 1 tells SetWindowPos to place the window beneath all others.
        /// </summary>
        static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
        private const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Switch names, matched case-insensitively through SwitchSettings.
        /// </summary>
        internal const string ClientVersion = "/ClientVersion";
        internal const string SourcePath = "/SourcePath";
        internal const string DestinationPath = "/DestinationPath";
        internal const string LogLevel = "/LogLevel";
        internal const string LogName = "/LogName";
        internal const string LogPath = "/LogPath";
        internal const string InstallElevationService = "/InstallElevationService";
        internal const string InstallFlexAppService = "/InstallFlexAppService";
        internal const string InstallProfileCleanupService = "/InstallProfileCleanupService";

        internal const string ElevationVersion = "/ElevationVersion";
        internal const string FlexAppVersion = "/FlexAppVersion";
        internal const string ProfileVersion = "/ProfileVersion";

        internal const string Uninstall = "/Uninstall";
        internal const string Debug = "/Debug";
        internal const string CleanupSource = "/CleanupSource";

        /// <summary>
        /// The setting each switch sets; the three Install*Service switches set a component's flag.
        /// </summary>
        private static readonly Dictionary<string, string> SwitchSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ClientVersion, "ClientVersion" }, { SourcePath, "SourcePath" }, { DestinationPath, "DestinationPath" },
            { LogLevel, "LogLevel" }, { LogName, "LogName" }, { LogPath, "LogPath" },
            { InstallElevationService, "InstallElevation" }, { InstallFlexAppService, "InstallFlexApp" },
            { InstallProfileCleanupService, "InstallProfile" }, { ElevationVersion, "ElevationVersion" },
            { FlexAppVersion, "FlexAppVersion" }, { ProfileVersion, "ProfileVersion" },
            { Uninstall, "Uninstall" }, { Debug, "Debug" }, { CleanupSource, "CleanupSource" }
        };

        /// <summary>
        /// Maps the switches onto the settings, then deploys, or with /Uninstall removes, the client.
        /// Returns 0, or 1 when a step throws (a missing source folder among them).
        /// </summary>
        static int Main(string[] args)
        {
            // The zero coordinates and size are ignored because of the NOMOVE and NOSIZE flags.
            SetWindowPos(GetConsoleWindow(), HWND_BOTTOM, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);

            // A bool switch stands alone (/Uninstall); the others take the next argument as value.
            for (var i = 0; i < args.Length; i++)
            {
                // Arguments not found in SwitchSettings are skipped silently, and a repeated
                // switch leaves its last value.
                if (SwitchSettings.TryGetValue(args[i], out var name))
                {
                    // The setting's declared type decides parsing: a bool switch becomes true
                    // without consuming an argument, while any other type consumes the next
                    // argument via ++i and converts it with the type's converter, e.g.
                    // /InstallFlexAppService Deploy sets the InstallFlexApp enum flag.
                    var type = Settings.Default.Properties[name].PropertyType;
                    Settings.Default[name] = type == typeof(bool) ? true : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(args[++i]);
                }
            }

            // Runs after the switches, so an explicit version argument survives unless it equals
            // the default value itself.
            ApplyBuildVersionToSettingsWhenDefault();

            ILogManager logManager = null;
            try
            {
                var kernel = IoCStartup.Startup();
                // The log manager is resolved first so that a failure in later resolution or
                // deployment can be logged as fatal.
                logManager = kernel.Get<ILogManager>();
                var startupManager = kernel.Get<IStartupManager>();
                if (Settings.Default.Uninstall)
                {
                    startupManager.ReverseDeploy();
                }
                else
                {
                    startupManager.Deploy();
                }

                return 0;
            }
            catch (Exception exception)
            {
                // When the kernel or the log manager could not be built, the exception goes to
                // standard error instead.
                if (logManager == null)
                {
                    Console.Error.WriteLine(exception);
                }
                else
                {
                    logManager.WriteFatal(exception);
                }

                return 1;
            }
        }

        /// <summary>
        /// The value the five version settings hold when neither configuration nor a switch changed
        /// them; it is compared case-insensitively below.
        /// </summary>
        private const string VersionSettingDefault = "5.5b6";

        private static void ApplyBuildVersionToSettingsWhenDefault()
        {
            string buildVersion = null;
            try
            {
                // First throws when the assembly has no informational version attribute, and the
                // catch then leaves every setting as it is.
                buildVersion = Assembly.GetExecutingAssembly().GetCustomAttributes(true).OfType<AssemblyInformationalVersionAttribute>().First().InformationalVersion;
            }
            catch
            {
                // Ignore failures; fall back to user setting value.
                return;
            }

            if (string.IsNullOrEmpty(buildVersion))
            {
                return;
            }

            // Each version setting is replaced independently and only while it equals the default;
            // e.g. with build version B and FlexAppVersion still default, FlexAppVersionFileName
            // becomes version_B.
            if (string.Equals(Settings.Default.ClientVersion, VersionSettingDefault, StringComparison.OrdinalIgnoreCase))
            {
                Settings.Default.ClientVersion = buildVersion;
            }

            if (string.Equals(Settings.Default.ElevationVersion, VersionSettingDefault, StringComparison.OrdinalIgnoreCase))
            {
                Settings.Default.ElevationVersion = buildVersion;
            }

            if (string.Equals(Settings.Default.FlexAppVersion, VersionSettingDefault, StringComparison.OrdinalIgnoreCase))
            {
                Settings.Default.FlexAppVersion = buildVersion;
            }

            if (string.Equals(Settings.Default.ProfileVersion, VersionSettingDefault, StringComparison.OrdinalIgnoreCase))
            {
                Settings.Default.ProfileVersion = buildVersion;
            }

            if (string.Equals(Settings.Default.ClientDotNetVersion, VersionSettingDefault, StringComparison.OrdinalIgnoreCase))
            {
                Settings.Default.ClientDotNetVersion = buildVersion;
            }
        }
    }
}
