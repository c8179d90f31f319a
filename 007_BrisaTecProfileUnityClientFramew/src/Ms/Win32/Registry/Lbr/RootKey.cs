namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr
{
	/// <remarks>
	/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa384129(v=vs.85).aspx
	/// </remarks>
	public enum RootKey : uint
	{
		/// <summary>
		/// This registry key contains information about file association and COM classes. It is an amalgamation of the HKEY_LOCAL_MACHINE\Software\Classes and HKEY_CURRENT_USER\Software\Classes. If a value exists in HKEY_CURRENT_USER\Software\Classes it will take precedence over the value existing in HKEY_LOACL_MACHINE\Software\Classes with the same name.
		/// </summary>
		HKEY_CLASSES_ROOT = 0x80000000, // this is a virtual hive

		/// <summary>
		/// This registry key contains information about the current user preferences. It maps to a sub key within HKEY_USERS that uses the Security Identifier (SID) of the currently logged in user.
		/// </summary>
		HKEY_CURRENT_USER = 0x80000001,

		/// <summary>
		/// This contains all information about current hardware profile of the computer including hardware and operating system information, such as bus type, system memory, device drivers, and startup control data.
		/// </summary>
		HKEY_LOCAL_MACHINE = 0x80000002,

		/// <summary>
		/// This registry key is used to load the currently logged in user's preferences into the HKEY_CURRENT_USER key.
		/// </summary>
		HKEY_USERS = 0x80000003,

		/// <summary>
		/// This key allows you access to performance data.
		/// </summary>
		HKEY_PERFORMANCE_DATA = 0x80000004,

		/// <summary>
		/// This key contains display settings and drivers. It is an amalgamation of the HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Hardware Profiles\Current key.
		/// </summary>
		HKEY_CURRENT_CONFIG = 0x80000005, // this is a virtual hive, an amalgamation of HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Hardware Profiles\Current

		/// <summary>
		/// Dynamic Registry for stats (from the Win9x days), not meaningful in newer versions of Windows.
		/// </summary>
		HKEY_DYN_DATA = 0x80000006
	}
}
