namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Info
{
	/// <remarks>
	/// Always add most recent as last item, the code is written in such a way that the order of the values in this enum would always be same, if not, we ll fail
	/// </remarks>
	public enum OsVersion
	{
		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Win2000 = 0,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		WinXp = 1,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Win2003 = 2,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Vista = 3,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Win2008 = 4,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Win2008R2 = 5,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Win7 = 6,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Win8 = 7,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// 
		/// There is no way to differentiate between the regular windows version and servers starting at 6.3, so this only exists for internal code parity purposes.  
		/// </remarks>
		Win8p1 = 8,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Win2012 = 9,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/aa380775%28v=vs.85%29.aspx
		/// </remarks>
		Win2012R2 = 10,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724358%28v=vs.85%29.aspx?f=255&MSPPError=-2147217396
		/// </remarks>
		Win10 = 11,

		/// <remarks>
		/// https://blogs.windows.com/buildingapps/2017/05/23/16299/
		/// </remarks>
		Win10IoT = 12,

		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724358%28v=vs.85%29.aspx?f=255&MSPPError=-2147217396#Windows_Server_2016
		/// </remarks>
		Win2016 = 13,

		/// <remarks>
		/// https://docs.microsoft.com/en-us/windows/desktop/sysinfo/operating-system-version
		/// </remarks>
		Win2019	= 14,

		/// <summary>
		/// Numbers continue in sequence. Add new versions at the end with the next number, because
		/// code depends on this ordering.
		/// </summary>
		Win11 = 15,

		Win11IoT = 16,

		Win2022 = 17,

		/// <summary>
		/// Currently the highest value; any newer version must go after it.
		/// </summary>
		Win2025 = 18
	}
}
