/*
 * Wraps the Windows Terminal Services API to list user sessions on a server and to show a message
 * box in each of them. ListUsers opens a server handle, enumerates sessions, reads each session's
 * user and domain name, keeps only sessions with an id above 0 and closes the handle.
 * SendNotificationToAllUsers calls ListUsers for the local machine, then sends the same title and
 * message to every listed session.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceProcess;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.License.Service.Messaging
{
	/// <summary>
	/// collection of methods for dll import low level utility for session messaging
	/// </summary>
	internal class SessionUtil
	{
		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error read the error code of a failed send.
		/// </summary>
		[DllImport("wtsapi32.dll", SetLastError = true)]
		private static extern bool WTSSendMessage(IntPtr hServer,
			[MarshalAs(UnmanagedType.I4)] int SessionId,
			String pTitle,
			[MarshalAs(UnmanagedType.U4)] int TitleLength,
			String pMessage,
			[MarshalAs(UnmanagedType.U4)] int MessageLength,
			[MarshalAs(UnmanagedType.U4)] int Style,
			[MarshalAs(UnmanagedType.U4)] int Timeout,
			[MarshalAs(UnmanagedType.U4)] out int pResponse,
			bool bWait);


		[DllImport("wtsapi32.dll")]
		private static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);

		[DllImport("wtsapi32.dll")]
		private static extern void WTSCloseServer(IntPtr hServer);

		[DllImport("wtsapi32.dll")]
		private static extern Int32 WTSEnumerateSessions(
			IntPtr hServer,
			[MarshalAs(UnmanagedType.U4)] Int32 Reserved,
			[MarshalAs(UnmanagedType.U4)] Int32 Version,
			ref IntPtr ppSessionInfo,
			[MarshalAs(UnmanagedType.U4)] ref Int32 pCount);

		[DllImport("wtsapi32.dll")]
		private static extern void WTSFreeMemory(IntPtr pMemory);

		[DllImport("Wtsapi32.dll")]
		private static extern bool WTSQuerySessionInformation(System.IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out System.IntPtr ppBuffer, out uint pBytesReturned);

		#region Nested type: WTS_CONNECTSTATE_CLASS

		/// <summary>
		/// Members take implicit values from 0 in declaration order, and these must match the
		/// native enumeration, so reordering or inserting members changes what is marshalled.
		/// </summary>
		public enum WTS_CONNECTSTATE_CLASS
		{
			WTSActive,
			WTSConnected,
			WTSConnectQuery,
			WTSShadow,
			WTSDisconnected,
			WTSIdle,
			WTSListen,
			WTSReset,
			WTSDown,
			WTSInit
		}

		#endregion


		#region Nested type: WTS_INFO_CLASS

		/// <summary>
		/// As with the connect-state enum, member positions fix the numeric info class passed to
		/// WTSQuerySessionInformation.
		/// </summary>
		public enum WTS_INFO_CLASS
		{
			WTSInitialProgram,
			WTSApplicationName,
			WTSWorkingDirectory,
			WTSOEMId,
			WTSSessionId,
			WTSUserName,
			WTSWinStationName,
			WTSDomainName,
			WTSConnectState,
			WTSClientBuildNumber,
			WTSClientName,
			WTSClientDirectory,
			WTSClientProductId,
			WTSClientHardwareId,
			WTSClientAddress,
			WTSClientDisplay,
			WTSClientProtocolType
		}

		#endregion

		#region Nested type: WTS_SESSION_INFO

		/// <summary>
		/// Field order and types mirror the native ANSI session record, because elements are read
		/// straight from the unmanaged array that WTSEnumerateSessions returns.
		/// </summary>
		private struct WTS_SESSION_INFO
		{
			public Int32 SessionID;
			[MarshalAs(UnmanagedType.LPStr)] public String pWinStationName;

			public WTS_CONNECTSTATE_CLASS State;
		}

		#endregion

		public static IntPtr OpenServer(String Name)
		{
			IntPtr server = WTSOpenServer(Name);
			return server;
		}

		public static void CloseServer(IntPtr ServerHandle)
		{
			WTSCloseServer(ServerHandle);
		}

		/// <summary>
		/// utility used to list users connected to the terminal server
		/// </summary>
		/// <param name="ServerName">terminal server name</param>
		/// <returns></returns>
		public static List<SessionUser> ListUsers(String ServerName)
		{
			IntPtr server = IntPtr.Zero;
			var ret = new List<SessionUser>();
			server = OpenServer(ServerName);

			try
			{
				var userSessionInfoPtr = IntPtr.Zero;
				var userPageData = IntPtr.Zero;
				var domainPageData = IntPtr.Zero;
				var sessionCount = 0;
				// Reserved must be 0 and Version must be 1. A nonzero result means success and
				// fills sessionCount and the array pointer.
				var memSize = WTSEnumerateSessions(server, 0, 1, ref userSessionInfoPtr, ref sessionCount);
				var dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
				var currentSession = userSessionInfoPtr;
				uint bytes = 0; 
				if (memSize != 0)
				{
					for (var i = 0; i < sessionCount; i++)
					{
						var si = (WTS_SESSION_INFO) Marshal.PtrToStructure(currentSession, typeof(WTS_SESSION_INFO));
						// The pointer advances by the marshalled struct size, so for three
						// sessions it reads at offsets 0, dataSize and 2 × dataSize.
						currentSession += dataSize;
						// User and domain names come back as unmanaged buffers and are read as
						// ANSI strings.
						WTSQuerySessionInformation(server, si.SessionID, WTS_INFO_CLASS.WTSUserName, out userPageData, out bytes);
						WTSQuerySessionInformation(server, si.SessionID, WTS_INFO_CLASS.WTSDomainName, out domainPageData, out bytes);
						var user = new SessionUser { User = Marshal.PtrToStringAnsi(userPageData), Domain = Marshal.PtrToStringAnsi(domainPageData), SessionId = si.SessionID };
						// Session 0 is left out; only sessions with a positive id are returned.
						if (si.SessionID > 0)
						{
							ret.Add(user);
						}

						// Both name buffers are freed on every pass, including for sessions that
						// were left out.
						WTSFreeMemory(userPageData);
						WTSFreeMemory(domainPageData);
					}

					// The session array is freed only when enumeration succeeded.
					WTSFreeMemory(userSessionInfoPtr);
				}
			}
			finally
			{
				// The handle is closed in finally, so an exception while marshalling does not
				// leave it open.
				CloseServer(server);
			}

			return ret;
		}

		/// <summary>
		/// nested User class
		/// </summary>
		internal class SessionUser
		{
			internal string User { get; set; }
			internal string Domain { get; set; }
			internal int SessionId { get; set; }
		}

		/// <summary>
		/// This method takes a user session title and message and sends it to each user session on the local machine.
		/// An empty string is returned when the messages were sent, or an error text
		/// when no active sessions were found.
		/// </summary>
		/// <param name="title"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public static String SendNotificationToAllUsers(String title, String message)
		{
			List<SessionUser> userInfo = ListUsers(Environment.MachineName);
			if (userInfo.Count < 1)
			{
				int error = Marshal.GetLastWin32Error();
				return string.Format("No active sessions found: errorCode: {0}", error);
			}

			var server = OpenServer(Environment.MachineName);
			// Lengths are taken from the character counts of the .NET strings.
			int titleLength = title.Length;
			int messageLength = message.Length;
			int messageResult = 0;

			foreach (SessionUser user in userInfo)
			{
				if (user.SessionId >= 1)
				{
					// Style 0 is a plain OK box. Timeout 0 and bWait false make the call return
					// without waiting for the user. messageResult and the return value are not
					// read.
					WTSSendMessage(server, user.SessionId, title, titleLength, message, messageLength, 0, 0, out messageResult, false);
				}
			}

			CloseServer(server);

			// An empty string means a send was attempted for each listed session.
			return string.Empty;
		}
	}
}
