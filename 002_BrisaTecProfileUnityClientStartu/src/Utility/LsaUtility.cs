/*
 * Grants and lists Windows user rights for an account through P/Invoke calls into the LSA and
 * account-lookup functions in advapi32. SetRight and GetRights both start the same way. They
 * resolve the account name to a SID by calling LookupAccountName twice, once to learn the buffer
 * sizes and once to fill the buffers. They then open the local policy with every access bit set
 * and make one LSA call on that handle. LSA status codes are turned into Win32 codes with
 * LsaNtStatusToWinError before they are checked. SetRight reports a failure by throwing through
 * IfErrorThrowErrorMessage, and GetRights by throwing Win32Exception.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Startup.Utility
{
	public class LsaUtility
	{
		/// <summary>
		/// Access-mask bits for LsaOpenPolicy. Each member is a distinct bit, and the thirteen
		/// values from 1 to 4096 OR together to 8191, which is the mask both methods pass.
		/// </summary>
		private enum LSA_AccessPolicy : long
		{
			POLICY_VIEW_LOCAL_INFORMATION = 1L,
			POLICY_VIEW_AUDIT_INFORMATION = 2L,
			POLICY_GET_PRIVATE_INFORMATION = 4L,
			POLICY_TRUST_ADMIN = 8L,
			POLICY_CREATE_ACCOUNT = 16L,
			POLICY_CREATE_SECRET = 32L,
			POLICY_CREATE_PRIVILEGE = 64L,
			POLICY_SET_DEFAULT_QUOTA_LIMITS = 128L,
			POLICY_SET_AUDIT_REQUIREMENTS = 256L,
			POLICY_AUDIT_LOG_ADMIN = 512L,
			POLICY_SERVER_ADMIN = 1024L,
			POLICY_LOOKUP_NAMES = 2048L,
			POLICY_NOTIFICATION = 4096L
		}

		/// <summary>
		/// Managed layout of the object-attributes block that LsaOpenPolicy takes by reference.
		/// Both methods zero every field before the call.
		/// </summary>
		private struct LSA_OBJECT_ATTRIBUTES
		{
			public int Length;

			public IntPtr RootDirectory;

			public readonly LSA_UNICODE_STRING ObjectName;

			public uint Attributes;

			public IntPtr SecurityDescriptor;

			public IntPtr SecurityQualityOfService;
		}

		/// <summary>
		/// Counted UTF-16 string as the LSA functions use it. Length and MaximumLength are byte
		/// counts, not character counts, and Buffer points at unmanaged memory.
		/// </summary>
		private struct LSA_UNICODE_STRING
		{
			public ushort Length;

			public ushort MaximumLength;

			public IntPtr Buffer;
		}

		[DllImport("advapi32.dll", EntryPoint = "LsaOpenPolicy")]
		private static extern uint LsaOpenPolicy(ref LSA_UNICODE_STRING SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, int DesiredAccess, out IntPtr PolicyHandle);

		[DllImport("advapi32.dll", EntryPoint = "LsaAddAccountRights", SetLastError = true)]
		private static extern uint LsaAddAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, LSA_UNICODE_STRING[] UserRights, uint CountOfRights);

		[DllImport("advapi32", EntryPoint = "FreeSid")]
		public static extern void FreeSid(IntPtr pSid);

		[DllImport("advapi32.dll", EntryPoint = "LookupAccountName", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool LookupAccountName(string lpSystemName, string lpAccountName, IntPtr psid, ref int cbsid, StringBuilder domainName, ref int cbdomainLength, ref int use);

		[DllImport("advapi32.dll", EntryPoint = "IsValidSid")]
		private static extern bool IsValidSid(IntPtr pSid);

		[DllImport("advapi32.dll", EntryPoint = "LsaClose")]
		private static extern long LsaClose(IntPtr ObjectHandle);

		[DllImport("kernel32.dll", EntryPoint = "GetLastError")]
		private static extern int GetLastError();

		[DllImport("advapi32.dll", EntryPoint = "LsaNtStatusToWinError")]
		private static extern int LsaNtStatusToWinError(uint status);

		[DllImport("advapi32.dll", EntryPoint = "LsaEnumerateAccountRights", SetLastError = true)]
		private static extern uint LsaEnumerateAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, out IntPtr UserRightsPtr, out int CountOfRights);

		/// <summary>
		/// Grants one privilege to an account and returns the last Win32 code checked, which is 0
		/// when the right was added. Each failing step hands its code to IfErrorThrowErrorMessage,
		/// which throws for any non-zero code. logManager is optional and only drives the debug
		/// trace, which is why every write is guarded by a null check.
		/// </summary>
		public static long SetRight(string accountName, string privilegeName, ILogManager logManager = null)
		{
			long num = 0L;
			IntPtr intPtr = IntPtr.Zero;
			int cbsid = 0;
			StringBuilder stringBuilder = new StringBuilder();
			int cbdomainLength = 0;
			int use = 0;
			if (logManager != null)
			{
				logManager.WriteDebug("LsaUtility.SetRight calling LookupAccountName to get buffer size");
			}
			// Sizing call with an empty SID buffer and zero lengths. It writes the needed SID byte
			// count into cbsid and the domain name length into cbdomainLength, so its own result
			// is only logged and never acted on.
			bool flag = LookupAccountName(string.Empty, accountName, intPtr, ref cbsid, stringBuilder, ref cbdomainLength, ref use);
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} result      : {flag}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug("LsaUtility.SetRight accountName : " + accountName);
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} domainName  : {stringBuilder}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} sidSize     : {cbsid}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} nameSize    : {cbdomainLength}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} accountType : {use}");
			}
			// Both buffers are now allocated at the sizes the first call reported. The SID memory
			// is unmanaged and is released with FreeHGlobal after the policy work.
			stringBuilder = new StringBuilder(cbdomainLength);
			intPtr = Marshal.AllocHGlobal(cbsid);
			if (logManager != null)
			{
				logManager.WriteDebug("LsaUtility.SetRight calling LookupAccountName to get sid for the account");
			}
			flag = LookupAccountName(string.Empty, accountName, intPtr, ref cbsid, stringBuilder, ref cbdomainLength, ref use);
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} result      : {flag}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug("LsaUtility.SetRight accountName : " + accountName);
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} domainName  : {stringBuilder}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} sidSize     : {cbsid}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} nameSize    : {cbdomainLength}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} accountType : {use}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} LookupAccountName result     : {flag}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} IsValidSid                   : {IsValidSid(intPtr)}");
			}
			if (logManager != null)
			{
				logManager.WriteDebug($"{"LsaUtility"}.{"SetRight"} LookupAccountName domainName : {stringBuilder}");
			}
			// Only the second lookup's result decides the path. On failure the code reads the
			// error the P/Invoke recorded (SetLastError is on) and passes it on to be thrown.
			if (!flag)
			{
				num = Marshal.GetLastWin32Error();
				IfErrorThrowErrorMessage(num, "LookupAccountName failed: " + num);
			}
			else
			{
				LSA_UNICODE_STRING SystemName = default(LSA_UNICODE_STRING);
				// 8191 is every LSA_AccessPolicy bit combined (1 + 2 + 4 + ... + 4096), so the
				// policy handle is opened with all of them.
				int num2 = 8191;
				IntPtr PolicyHandle = IntPtr.Zero;
				LSA_OBJECT_ATTRIBUTES ObjectAttributes = default(LSA_OBJECT_ATTRIBUTES);
				ObjectAttributes.Length = 0;
				ObjectAttributes.RootDirectory = IntPtr.Zero;
				ObjectAttributes.Attributes = 0u;
				ObjectAttributes.SecurityDescriptor = IntPtr.Zero;
				ObjectAttributes.SecurityQualityOfService = IntPtr.Zero;
				// SystemName and ObjectAttributes stay zeroed. The NTSTATUS is converted to a
				// Win32 code so the same zero/non-zero check and message formatting apply as for
				// the lookup.
				num = LsaNtStatusToWinError(LsaOpenPolicy(ref SystemName, ref ObjectAttributes, num2, out PolicyHandle));
				if (num != 0)
				{
					IfErrorThrowErrorMessage(num, "OpenPolicy failed: " + num);
				}
				else
				{
					LSA_UNICODE_STRING[] array = new LSA_UNICODE_STRING[1];
					array[0] = default(LSA_UNICODE_STRING);
					array[0].Buffer = Marshal.StringToHGlobalUni(privilegeName);
					// Length counts the bytes without a terminator and MaximumLength includes one.
					// For a 19-character name such as SeServiceLogonRight, that gives 38 and 40.
					array[0].Length = (ushort)(privilegeName.Length * 2);
					array[0].MaximumLength = (ushort)((privilegeName.Length + 1) * 2);
					// The SID filled by the second lookup is passed directly, with a one-element
					// rights array and a count of 1.
					uint status = LsaAddAccountRights(PolicyHandle, intPtr, array, 1);
					if (status != 0)
					{
						num = LsaNtStatusToWinError(status);
						IfErrorThrowErrorMessage(num, "LsaAddAccountRights failed ntStatus: " + status + " winErrorCode: " + num);
					}
					LsaClose(PolicyHandle);
				}
				Marshal.FreeHGlobal(intPtr);
			}
			return num;
		}

		/// <summary>
		/// Returns the names of the rights an account holds, or an empty list when it holds none.
		/// Unlike SetRight, this is an instance method with no logging. It throws Win32Exception
		/// when the lookup, the policy open or the enumeration fails.
		/// </summary>
		public System.Collections.Generic.IList<string> GetRights(string accountName)
		{
			System.Collections.Generic.IList<string> list = new System.Collections.Generic.List<string>();
			string message = string.Empty;
			long num = 0L;
			IntPtr sid = IntPtr.Zero;
			int cbsid = 0;
			StringBuilder stringBuilder = new StringBuilder();
			int cbdomainLength = 0;
			int use = 0;
			// Same two-step lookup as in SetRight. The first call's return value is ignored
			// because it only supplies the sizes.
			LookupAccountName(string.Empty, accountName, sid, ref cbsid, stringBuilder, ref cbdomainLength, ref use);
			stringBuilder = new StringBuilder(cbdomainLength);
			sid = Marshal.AllocHGlobal(cbsid);
			if (!LookupAccountName(string.Empty, accountName, sid, ref cbsid, stringBuilder, ref cbdomainLength, ref use))
			{
				num = Marshal.GetLastWin32Error();
				message = "LookupAccountName failed: " + num;
				throw new Win32Exception((int)num, message);
			}
			LSA_UNICODE_STRING SystemName = default(LSA_UNICODE_STRING);
			IntPtr PolicyHandle = IntPtr.Zero;
			IntPtr UserRightsPtr = IntPtr.Zero;
			int CountOfRights = 0;
			LSA_OBJECT_ATTRIBUTES ObjectAttributes = default(LSA_OBJECT_ATTRIBUTES);
			ObjectAttributes.Length = 0;
			ObjectAttributes.RootDirectory = IntPtr.Zero;
			ObjectAttributes.Attributes = 0u;
			ObjectAttributes.SecurityDescriptor = IntPtr.Zero;
			ObjectAttributes.SecurityQualityOfService = IntPtr.Zero;
			num = LsaNtStatusToWinError(LsaOpenPolicy(ref SystemName, ref ObjectAttributes, 8191, out PolicyHandle));
			if (num != 0)
			{
				message = $"OpenPolicy failed: {num}.";
				throw new Win32Exception((int)num, message);
			}
			try
			{
				num = LsaNtStatusToWinError(LsaEnumerateAccountRights(PolicyHandle, sid, out UserRightsPtr, out CountOfRights));
				if (num != 0)
				{
					// An error code of 2 from the enumeration is treated as no rights assigned and
					// yields an empty list rather than an exception.
					if (num == 2)
					{
						return new System.Collections.Generic.List<string>();
					}
					message = $"LsaEnumerateAccountRights failed: {num}";
					throw new Win32Exception((int)num, message);
				}
				// The rights come back as a contiguous array of LSA_UNICODE_STRING structs. The
				// loop walks it by advancing a raw address by the struct size on each pass,
				// reading each Buffer as a string.
				long num2 = UserRightsPtr.ToInt64();
				for (int i = 0; i < CountOfRights; i++)
				{
					LSA_UNICODE_STRING lSA_UNICODE_STRING = (LSA_UNICODE_STRING)Marshal.PtrToStructure(new IntPtr(num2), typeof(LSA_UNICODE_STRING));
					string item = Marshal.PtrToStringAuto(lSA_UNICODE_STRING.Buffer);
					((ICollection<string>)list).Add(item);
					num2 += Marshal.SizeOf((object)lSA_UNICODE_STRING);
				}
			}
			finally
			{
				// The handle is closed in finally, so it is still released after the early
				// empty-list return or an enumeration exception.
				LsaClose(PolicyHandle);
			}
			Marshal.FreeHGlobal(sid);
			return list;
		}

		/// <summary>
		/// Zero means success and does nothing. Any other code throws a plain Exception whose text
		/// combines the caller's message, the code and the system description that Win32Exception
		/// looks up for that code.
		/// </summary>
		private static void IfErrorThrowErrorMessage(long exitcode, string message)
		{
			if (exitcode != 0)
			{
				throw new Exception($"{message}.  Exit code was: {exitcode}.  Message was: {new Win32Exception((int)exitcode).Message}.");
			}
		}
	}
}
