/*
 * Read-only contract describing the local machine and session: OS version, bitness and language,
 * executable paths, network addresses, environment variables, and the current user and SID. It
 * also offers lookups by index or by SID. OsVersion and OSLanguage rely on implicit numbering, so
 * their numeric values depend on member order.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys.Info
{
    using System;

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
        string EnvironmentGetVariable(string variable);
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
        string AccountName(string sid);
        string Sid { get; }
        string IpAddressX(int index);
        string IpAddressXFormatted(int index);

        int GetOutlookVersion();
        OSLanguage GetOSLanguage();
    }

    /// <summary>
    /// Implicit values are English 0, German 1 and Japanese 2. Inserting a member shifts every
    /// later value.
    /// </summary>
    public enum OSLanguage
    {
        English,
        German,
        Japanese
    }

    /// <summary>
    /// Only Win2000 has an explicit value; the rest count up in listed order, so Win10 is 11 and
    /// Win2022 is 15. Inserting a member renumbers everything after it.
    /// </summary>
    public enum OsVersion
    {
        Win2000 = 0,
        WinXp,
        Win2003,
        Vista,
        Win2008,
        Win2008R2,
        Win7,
        Win8,
        Win8p1,
        Win2012,
        Win2012R2,
        Win10,
        Win2016,
        Win2019,
        Win11,
        Win2022
    }
}
