using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Info
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/system.environment.aspx
    /// </summary>
    public interface IComputerInfo
    {
        /// <summary>
        /// Code compares OsVersion values by their numeric order, so this relies on that enum
        /// staying ordered oldest to newest.
        /// </summary>
        OsVersion OsVersion { get; }

        string WinVer { get; }

        bool Is64BitOperatingSystem { get; }

        /// <summary>
        /// Checks to see if the computer has the RDSH Role installed
        /// </summary>
        bool IsRemoteDesktopServicesRoleInstalled { get; }

        /// <summary>
        /// Timeout value for the background check for remote desktop installed
        /// </summary>
        int TimeoutMsForIsRDSWmi { get; set; }

        /// <summary>
        /// Sends the outcome of the role check to the given log manager instead of returning it.
        /// </summary>
        void IsRemoteDesktopServicesRoleInstalledReport(ILogManager logManager);

        /// <remarks>
        /// https://msdn.microsoft.com/en-us/library/system.diagnostics.process.mainmodule.aspx
        /// </remarks>
        string ExecutingFromPath { get; }
        /// <summary>
        /// A second way of getting the executing path; both members are part of the contract.
        /// </summary>
        string ExecutingFromPath2 { get; }

		int RasCount { get; }

		string PrimaryPhysicalAddress { get; }

		string HostName { get; }

		bool IsWinNt { get; }

		/// <remarks>
		/// https://blogs.msdn.microsoft.com/ericlippert/2004/02/05/rounding-floating-point-numbers/
		/// </remarks>
		string Mhz { get; }

        string EnvironmentProgramFiles { get; }

        string EnvironmentTemp { get; }

        string EnvironmentSystemDirectory { get; }

        string EnvironmentSystemDrive { get; }

        string EnvironmentSystemRoot { get; }

        string EnvironmentWinDir { get; }

        string EnvironmentMachineName { get; }

        OperatingSystem EnvironmentOsVersion { get; }

        string EnvironmentHomePath { get; }

        string EnvironmentHomeDrive { get; }

        string EnvironmentUserDomainName { get; }

        string EnvironmentLogonServer { get; }

        string EnvironmentLogonServerNetLogon { get; }

        /// <summary>
        /// This is an int, so callers should expect negative values and wraparound.
        /// </summary>
        int EnvironmentTickCount { get; }

        string EnvironmentUserName { get; }

        string EnvironmentUserProfile { get; }

        string EnvironmentClientName { get; }

        string EnvironmentSessionName { get; }

        /// <summary>
        /// The Sid is returned as a string.
        /// </summary>
        string Sid { get; }

        /// <summary>
        /// Reads one named variable, for names without a dedicated property here.
        /// </summary>
        string EnvironmentGetVariable(string variable);

        /// <summary>
        /// Returns true if we actually did the lookup, false if we were not able to do the lookup
        /// This is because we can try to do a nice SimpleManagementObjectSearch, or if we can't read the net, we fallback to various registry entries for the win version
        /// </summary>
        /// <returns></returns>
        bool GetRDSHDetails();

        /// <summary>
        /// Tests by service name only; it does not report the service's state.
        /// </summary>
        bool DoesServiceExist(string serviceName);

        /// <summary>
        /// Maps a SID string to an account name.
        /// </summary>
        string AccountName(string sid);
    
		/// <param name="index">Starts from 0</param>
		/// <returns></returns>
		string IpAddressX(int index);

		/// <param name="index">Starts from 0</param>
		/// <returns></returns>
		string IpAddressXFormatted(int index);

		/// <remarks>
		/// https://social.technet.microsoft.com/Forums/office/en-US/86468e63-62de-4618-abd5-e3a8012174ed/determining-office-version-with-vbs?forum=outlook
		/// </remarks>
		int GetOutlookVersion();

		/// <summary>
		/// Only English, German and Japanese can be returned.
		/// </summary>
		OSLanguage GetOSLanguage();
    }
}
