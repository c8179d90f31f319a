/*
 * Declares a read-only view of the host machine and current session: OS version and bitness,
 * environment folders and variables, user and logon identity, network and hardware details, plus
 * lookups by variable name, service name, SID or index. All properties are getters only. The two
 * enums below give the typed results of OsVersion and GetOSLanguage.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Info
{
    public interface IComputerInfo
    {
        OsVersion OsVersion { get; }
        string WinVer { get; }
        bool Is64BitOperatingSystem { get; }

        bool IsRemoteDesktopServicesRoleInstalled { get; }
        string ExecutingFromPath { get; }
        string ExecutingFromPath2 { get; }
        int RasCount { get; }
        string PrimaryPhysicalAddress { get; }
        string HostName { get; }
        bool IsWinNt { get; }
        string Mhz { get; }
        string EnvironmentProgramFiles { get; }
        string EnvironmentTemp { get; }
        string EnvironmentSystemDirectory { get; }
        string EnvironmentSystemDrive { get; }
        string EnvironmentSystemRoot { get; }
        string EnvironmentWinDir { get; }
        string EnvironmentMachineName { get; }
        /// <summary>
        /// Typed as System.OperatingSystem, which the using System directive brings in, unlike the
        /// project's own OsVersion enum used above.
        /// </summary>
        OperatingSystem EnvironmentOsVersion { get; }
        string EnvironmentHomePath { get; }
        string EnvironmentHomeDrive { get; }
        string EnvironmentUserDomainName { get; }
        string EnvironmentLogonServer { get; }
        string EnvironmentLogonServerNetLogon { get; }
        int EnvironmentTickCount { get; }
        string EnvironmentUserName { get; }
        string EnvironmentUserProfile { get; }
        string EnvironmentClientName { get; }
        string EnvironmentSessionName { get; }
        string Sid { get; }
        string EnvironmentGetVariable(string variable);

        bool GetRDSHDetails();

        bool DoesServiceExist(string serviceName);
        string AccountName(string sid);
        string IpAddressX(int index);
        string IpAddressXFormatted(int index);
        int GetOutlookVersion();
        OSLanguage GetOSLanguage();
    }
    
    /// <summary>
    /// Only three languages can be told apart here. English is zero, so an unset or
    /// default(OSLanguage) value reads as English.
    /// </summary>
    public enum OSLanguage
    {
        English                     = 0,
        German                      = 1,
        Japanese                    = 2
    }

    /// <summary>
    /// Numeric order mixes client and server editions (Win2008R2 = 5 comes before Win7 = 6), so a
    /// &lt; or &gt; comparison crosses product lines. default(OsVersion) is Win2000.
    /// </summary>
    public enum OsVersion
    {
        Win2000                     = 0,
        WinXp                       = 1,
        Win2003                     = 2,
        Vista                       = 3,
        Win2008                     = 4,
        Win2008R2                   = 5,
        Win7                        = 6,
        Win8                        = 7,
        Win8p1                      = 8,
        Win2012                     = 9,
        Win2012R2                   = 10,
        Win10                       = 11,
        Win10IoT                    = 12,
        Win2016                     = 13,
        Win2019                     = 14,
        Win11                       = 15,
        Win11IoT                    = 16,
        Win2022                     = 17,
        Win2025                     = 18
    }
}
