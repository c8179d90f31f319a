using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Info
{
    /// <summary>
    /// Facts about this machine, its OS and the signed-in user, from the environment, the
    /// registry, the network adapters and WMI.
    /// </summary>
    public class ComputerInfo : IComputerInfo
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string TerminalServerKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Terminal Server";
        private readonly IRegistryManager _registryManager;
        private readonly IWmiManager _wmiManager;

        public ComputerInfo(IRegistryManager registryManager, IWmiManager wmiManager)
        {
            _registryManager = registryManager;
            _wmiManager = wmiManager;
        }

        /// <summary>
        /// From the version number, the build, and whether this is a server
        /// (InstallationType) or an IoT edition (ProductName).
        /// </summary>
        public OsVersion OsVersion
        {
            get
            {
                var version = Environment.OSVersion.Version;
                // The match is exact and case-sensitive, and a missing value counts as not a
                // server.
                var server = _registryManager.GetValue(CurrentVersionKey, "InstallationType") == "Server";
                var iot = (_registryManager.GetValue(CurrentVersionKey, "ProductName") ?? "").IndexOf("IoT", StringComparison.OrdinalIgnoreCase) >= 0;
                // A missing or non-numeric CurrentBuild leaves build at 0. That maps to Win2016 on
                // servers and Win10 otherwise.
                int.TryParse(_registryManager.GetValue(CurrentVersionKey, "CurrentBuild"), out var build);
                // For major 5, minor 0 is Win2000, minor 1 is WinXp, and any other minor is
                // Win2003.
                if (version.Major == 5)
                    return version.Minor == 0 ? OsVersion.Win2000 : version.Minor == 1 ? OsVersion.WinXp : OsVersion.Win2003;
                if (version.Major == 6)
                {
                    switch (version.Minor)
                    {
                        case 0: return server ? OsVersion.Win2008 : OsVersion.Vista;
                        case 1: return server ? OsVersion.Win2008R2 : OsVersion.Win7;
                        case 2: return server ? OsVersion.Win2012 : OsVersion.Win8;
                        // This also covers minor 3 and anything above it.
                        default: return server ? OsVersion.Win2012R2 : OsVersion.Win8p1;
                    }
                }
                // Servers are told apart by build number: 26100 and up is Win2025, 20348 and up
                // Win2022, 17763 and up Win2019, and anything lower Win2016. For example, build
                // 20348 gives Win2022.
                if (server)
                    return build >= 26100 ? OsVersion.Win2025 : build >= 20348 ? OsVersion.Win2022 : build >= 17763 ? OsVersion.Win2019 : OsVersion.Win2016;
                // Client builds from 22000 up are Windows 11, and IoT is taken from ProductName.
                if (build >= 22000)
                    return iot ? OsVersion.Win11IoT : OsVersion.Win11;
                return iot ? OsVersion.Win10IoT : OsVersion.Win10;
            }
        }

        /// <summary>The OS's product name, e.g. "Windows 10 Enterprise", else .NET's version string.</summary>
        public string WinVer => _registryManager.GetValue(CurrentVersionKey, "ProductName") ?? Environment.OSVersion.VersionString;

        public bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        public int TimeoutMsForIsRDSWmi { get; set; } = 5000;

        /// <summary>
        /// Asks WMI (Win32_TerminalServiceSetting), waiting at most TimeoutMsForIsRDSWmi; when WMI
        /// fails or is too slow, the registry's TSAppCompat flag answers.
        /// </summary>
        public bool IsRemoteDesktopServicesRoleInstalled
        {
            get
            {
                // A null result (timeout or WMI failure) falls back to the registry.
                bool? fromWmi = RdsFromWmi(out _);
                return fromWmi ?? RdsFromRegistry();
            }
        }

        public void IsRemoteDesktopServicesRoleInstalledReport(ILogManager logManager)
        {
            var fromWmi = RdsFromWmi(out var error);
            logManager.WriteInfo("IsRemoteDesktopServicesRoleInstalled (wmi)      : " + (fromWmi?.ToString() ?? "n/a " + error));
            logManager.WriteInfo("IsRemoteDesktopServicesRoleInstalled (registry) : " + RdsFromRegistry());
        }

        /// <summary>The folder of the running program (its entry assembly).</summary>
        public string ExecutingFromPath => Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);

        /// <summary>The folder of the process's main module.</summary>
        public string ExecutingFromPath2 => Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

        /// <summary>Open dial-up and VPN (point-to-point) connections.</summary>
        public int RasCount => NetworkInterface.GetAllNetworkInterfaces().Count(x => x.NetworkInterfaceType == NetworkInterfaceType.Ppp && x.OperationalStatus == OperationalStatus.Up);

        /// <summary>The MAC address of the first working adapter, as 12 hex digits, "" when there is none.</summary>
        public string PrimaryPhysicalAddress => UpInterfaces().Select(x => x.GetPhysicalAddress().ToString()).FirstOrDefault(x => x.Length > 0) ?? "";

        public string HostName => Dns.GetHostName();

        public bool IsWinNt => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>The first processor's clock speed in MHz, rounded to the nearest 100 MHz (as Windows reports it, e.g. 2394 gives "2400").</summary>
        public string Mhz
        {
            get
            {
                // The value is parsed with the invariant culture, and a non-numeric value throws.
                // Midpoints round up: 2450 gives 24.5, which rounds to 25, giving "2500".
                var mhz = double.Parse(_wmiManager.ProcessorCurrentClockSpeed, CultureInfo.InvariantCulture);
                return (Math.Round(mhz / 100, MidpointRounding.AwayFromZero) * 100).ToString(CultureInfo.InvariantCulture);
            }
        }

        public string EnvironmentProgramFiles => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        public string EnvironmentTemp => Environment.GetEnvironmentVariable("TEMP");
        public string EnvironmentSystemDirectory => Environment.SystemDirectory;
        public string EnvironmentSystemDrive => Environment.GetEnvironmentVariable("SystemDrive");
        public string EnvironmentSystemRoot => Environment.GetEnvironmentVariable("SystemRoot");
        public string EnvironmentWinDir => Environment.GetEnvironmentVariable("windir");
        public string EnvironmentMachineName => Environment.MachineName;
        public OperatingSystem EnvironmentOsVersion => Environment.OSVersion;
        public string EnvironmentHomePath => Environment.GetEnvironmentVariable("HOMEPATH");
        public string EnvironmentHomeDrive => Environment.GetEnvironmentVariable("HOMEDRIVE");
        public string EnvironmentUserDomainName => Environment.UserDomainName;
        public string EnvironmentLogonServer => Environment.GetEnvironmentVariable("LOGONSERVER");
        /// <summary>
        /// If LOGONSERVER is unset, the null concatenates as empty, giving just "\NETLOGON".
        /// </summary>
        public string EnvironmentLogonServerNetLogon => EnvironmentLogonServer + @"\NETLOGON";
        public int EnvironmentTickCount => Environment.TickCount;
        public string EnvironmentUserName => Environment.UserName;
        public string EnvironmentUserProfile => Environment.GetEnvironmentVariable("USERPROFILE");
        public string EnvironmentClientName => Environment.GetEnvironmentVariable("CLIENTNAME");
        public string EnvironmentSessionName => Environment.GetEnvironmentVariable("SESSIONNAME");

        /// <summary>
        /// This is null when the current token carries no user SID.
        /// </summary>
        public string Sid => WindowsIdentity.GetCurrent().User?.Value;

        public string EnvironmentGetVariable(string variable)
        {
            return Environment.GetEnvironmentVariable(variable);
        }

        public bool GetRDSHDetails()
        {
            // This is true whenever WMI answered in time, whether the answer was yes or no.
            return RdsFromWmi(out _).HasValue;
        }

        public bool DoesServiceExist(string serviceName)
        {
            // This only checks that the service's registry key exists.
            return _registryManager.HasKey(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + serviceName);
        }

        public string AccountName(string sid)
        {
            // A malformed SID string throws, and so does a SID that cannot be mapped to an
            // account.
            return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
        }

        /// <summary>The index-th IPv4 address of the working adapters (from 0), "" past the last.</summary>
        public string IpAddressX(int index)
        {
            // Addresses follow adapter enumeration order and then each adapter's address order.
            // Down and loopback adapters are skipped, and IPv6 addresses are dropped.
            return UpInterfaces().SelectMany(x => x.GetIPProperties().UnicastAddresses)
                .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork).Select(x => x.Address.ToString())
                .ElementAtOrDefault(index) ?? "";
        }

        /// <summary>IpAddressX with each part right-aligned in 3 characters: "10.0.0.5" gives " 10.  0.  0.  5".</summary>
        public string IpAddressXFormatted(int index)
        {
            var address = IpAddressX(index);
            // An empty result stays "" and is not padded.
            return address == "" ? "" : string.Join(".", address.Split('.').Select(x => x.PadLeft(3)));
        }

        /// <summary>The major version of the registered Outlook (Outlook.Application's CurVer, e.g. "Outlook.Application.16" gives 16), 0 when none.</summary>
        public int GetOutlookVersion()
        {
            var curVer = _registryManager.GetValue(@"HKEY_CLASSES_ROOT\Outlook.Application\CurVer", "");
            // The text after the last dot is parsed, so "Outlook.Application.16" gives 16. A value
            // without a dot is parsed whole, and a non-numeric ending throws.
            return curVer == null ? 0 : int.Parse(curVer.Substring(curVer.LastIndexOf('.') + 1), CultureInfo.InvariantCulture);
        }

        public OSLanguage GetOSLanguage()
        {
            // Only German and Japanese are distinguished; every other installed UI language
            // reports English.
            switch (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName)
            {
                case "de":
                    return OSLanguage.German;
                case "ja":
                    return OSLanguage.Japanese;
                default:
                    return OSLanguage.English;
            }
        }

        private static System.Collections.Generic.IEnumerable<NetworkInterface> UpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        private bool? RdsFromWmi(out string error)
        {
            error = null;
            try
            {
                // WMI runs on a pool thread so the wait can be bounded. On timeout the task keeps
                // running and its result is dropped.
                var task = Task.Run(() => _wmiManager.IsTerminalServer());
                if (task.Wait(TimeoutMsForIsRDSWmi))
                    return task.Result;
                error = "timed out after " + TimeoutMsForIsRDSWmi + " ms";
            }
            catch (Exception ex)
            {
                // Task.Wait wraps failures in an AggregateException, so the inner exception
                // carries the real message.
                error = (ex.InnerException ?? ex).Message;
            }
            return null;
        }

        private bool RdsFromRegistry()
        {
            return _registryManager.GetValue(TerminalServerKey, "TSAppCompat") == "1";
        }
    }
}
