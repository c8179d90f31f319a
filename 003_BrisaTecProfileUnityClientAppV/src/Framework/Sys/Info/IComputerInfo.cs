using System;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.AppV.Framework.Sys.Info
{
    /// <summary>
    /// Declares read-only queries about the local machine, its operating system, network adapters,
    /// environment variables and the current user and session. Most members are properties. A few
    /// take an argument: a variable name, a service name, a SID or an index. The file also defines
    /// the enums returned for the operating system version and language.
    /// </summary>
    public interface IComputerInfo
    {
        OsVersion OsVersion { get; }
        string WinVer { get; }
        bool Is64BitOperatingSystem { get; }
        bool IsRemoteDesktopServicesRoleInstalled { get; }
        string ExecutingFromPath { get; }
        /// <summary>
        /// Two separate path properties are declared; names alone do not tell them apart, so check
        /// the implementation before choosing one.
        /// </summary>
        string ExecutingFromPath2 { get; }

        int RasCount { get;  }

        string PrimaryPhysicalAddress { get; }

        string HostName { get; }
        bool IsWinNt { get; }

        string Mhz { get; }

        string EnvironmentProgramFiles { get; }

        string EnvironmentTemp { get; }
        string EnvironmentSystemDirectory { get; }
        string EnvironmentSystemDrive { get; }

        string EnvironmentGetVariable(string variable);

        string EnvironmentSystemRoot { get; }
        string EnvironmentWinDir { get; }

        string EnvironmentMachineName { get; }
        OperatingSystem EnvironmentOsVersion { get; }


        string EnvironmentHomePath { get; }
        string EnvironmentHomeDrive { get; }

        string EnvironmentUserDomainName { get; }
        string EnvironmentLogonServer { get; }
        string EnvironmentLogonServerNetLogon { get; }

        bool GetRDSHDetails();

        int EnvironmentTickCount { get; }
        string EnvironmentUserName { get; }
        string EnvironmentUserProfile { get; }

        string EnvironmentClientName { get; }
        string EnvironmentSessionName { get; }

        bool DoesServiceExist(string serviceName);

        string Sid { get; }

        string AccountName(string sid);

        string IpAddressX(int index);

        string IpAddressXFormatted(int index);

        int GetOutlookVersion();

        OSLanguage GetOSLanguage();
    }

    /// <summary>
    /// Three languages with explicit values starting at 0; any other language has no member here.
    /// </summary>
    public enum OSLanguage
    {
        English = 0,
        German = 1,
        Japanese = 2
    }

    /// <summary>
    /// Each member has an explicit number, so a new release must take a new value rather than
    /// renumber existing ones if these values are stored or compared.
    /// </summary>
    public enum OsVersion
    {
        Win2000 = 0,
        WinXp = 1,
        Win2003 = 2,
        Vista = 3,
        Win2008 = 4,
        Win2008R2 = 5,
        Win7 = 6,
        Win8 = 7,
        Win8p1 = 8,
        Win2012 = 9,
        Win2012R2 = 10,
        Win10 = 11,
        Win10IoT = 12,
        Win2016 = 13,
        Win2019 = 14,
        Win11 = 15,
        Win11IoT = 16,
        Win2022 = 17,
        Win2025 = 18
    }
}
