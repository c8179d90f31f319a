using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Management
{
	/// <summary>
	/// Flags enum, so several suites can be set at once. Test a bit with a mask or HasFlag, not
	/// with equality.
	/// </summary>
	[Flags]
	public enum ProductSuite : uint
	{
		/// <summary>
		/// Microsoft Small Business Server is installed with the restrictive client license in force.
		/// </summary>
		SmallBusinessServer = 0x00000001, // Microsoft Small Business Server was once installed on the system, but may have been upgraded to another version of Windows.

		/// <summary>
		/// Windows Server 2008 Datacenter, Windows Server 2003, Enterprise Edition, or Windows 2000 Advanced Server is installed.
		/// </summary>
		Enterprise = 0x00000002,	// Windows 2000 Advanced Server, Windows Server 2003 Enterprise Edition, or Windows Server 2008 Enterprise is installed.

		/// <summary>
		/// Microsoft BackOffice components are installed.
		/// </summary>
		BackOffice = 0x00000004, // Microsoft BackOffice components are installed.

		/// <summary>
		/// No summary is given here; the trailing comment lists the editions for this bit.
		/// </summary>
		CommunicationServer = 0x00000008, // Windows Server 2003, Standard Edition has been installed or upgraded to. or Windows 2000 Server has been upgraded to Microsoft Small Business Server

		/// <summary>
		/// Remote Desktop is installed.
		/// </summary>
		TerminalServices = 0x00000010, // Terminal Services is installed.  This value is always set.
		//If VER_SUITE_TERMINAL is set but <see>ProductSuite.SingleUserTS</see> is not set, the system is running in application server mode.

		SmallBusinessServerRestricted = 0x00000020, // Deprecated

		/// <summary>
		/// This edition of Windows XP is for Windows XP Embedded-based devices.
		/// </summary>
		XpEmbedded = 0x00000040, // Windows XP Embedded
		
		/// <summary>
		/// Windows Server 2003, Datacenter Edition or Windows 2000 Datacenter Server is installed.
		/// </summary>
		DataCenterServer = 0x00000080, // Windows 2000 Datacenter Server or Windows Server 2003, Datacenter Edition is installed.

		/// <summary>
		/// The server is configured for use with another product even if Terminal Services or Remote Desktop is installed.
		/// </summary>
		TerminalServicesOneOnly = 0x00000100, // Terminal Services is installed. If <see>ProductSuite.TerminalServices</see> is set, the system is running in application server mode. Only 2000 Server.

		/// <summary>
		/// Windows XP Home Edition or Windows XP Personal Edition is installed. 
		/// </summary>
		XpHomeEdition = 0x00000200, // Windows XP W/OUT Pro on NT5(.0)

		/// <summary>
		/// Windows Server 2003, Web Edition is installed.
		/// </summary>
		WinServer2003Web = 0x00000400,

		/// <summary>
		/// Windows Server 2003 R2 Datacenter Edition is installed.
		/// </summary>
		WinStorageServer2003R2 = 0x00002000,

		/// <summary>
		/// Windows Server 2003 Compute Cluster Edition or Windows Server 2003 64-Bit Cluster Edition, Standard Edition, Datacenter Edition, or Enterprise Edition is installed.
		/// </summary>
		WinServer2003Cluster = 0x00004000 // Microsoft Windows Server 2003 is running DataCenter x64 or Enterprise x64, or Windows Server 2008 is running Standard Edition as a cluster node.
	}

}
