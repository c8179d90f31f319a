#region NameSpaces

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

#endregion

namespace BrisaTec.ProfileUnity.Client.License.Service.Framework
{
	/// <summary>
	/// Resolves an account name to its SID with the usual two-call pattern of sizing the buffers
	/// first, then filling them.
	/// </summary>
	public static class SidHelper
	{
		#region DllImport

		/// <summary>
		/// Retrieves a security identifier (SID) for the account and the name of the domain on which the account was found.
		/// </summary>
		/// <param name="systemName">Specifies the target computer.</param>
		/// <param name="accountName">Specifies the account name of the SID to look up.</param>
		/// <param name="sid">Pointer to a SID structure that receives the SID for the specified account.</param>
		/// <param name="sidLen">Specifies the size, in bytes, of the Sid buffer.</param>
		/// <param name="domainName">Pointer to a buffer that receives the name of the domain where the account name was found.</param>
		/// <param name="domainNameLen">Specifies the size, in TCHARs, of the ReferencedDomainName buffer.</param>
		/// <param name="peUse">Pointer to a SID_NAME_USE enumeration value that indicates the type of the account.</param>
		/// <returns>If the function succeeds, the function returns nonzero.</returns>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern bool LookupAccountName(
			string systemName,
			string accountName,
			[MarshalAs(UnmanagedType.LPArray)] Byte[] sid,
			ref Int32 sidLen,
			StringBuilder domainName,
			ref Int32 domainNameLen,
			out InternalSidNameUse peUse);

		#endregion

		/// <summary>
		/// Retrieves a security identifier (SID) for the account and the name of the domain on which the account was found.
		/// </summary>
		/// <param name="systemName">Specifies the target computer.</param>
		/// <param name="accountName">Specifies the account name of the SID to look up.</param>
		/// <returns>An object that represents the security identifier (SID) of the specified account.</returns>
		public static SecurityIdentifier LookupAccountName(
			string systemName,
			string accountName,
			out string strDomainName,
			out InternalSidNameUse accountType)
		{
			// Zero sizes make the first call fail on purpose and report the sizes it needs.
			var sidLength = 0;		// initial SID buffer size
			var domainLength = 0;	// initial domain name buffer size
			// Create buffers
			LookupAccountName(systemName, accountName, null, ref sidLength, null, ref domainLength, out accountType);

			// Check that function failed. Function must fail due to lack of insufficient buffer size
			if (Marshal.GetLastWin32Error() != /* ERROR_INSUFFICIENT_BUFFER */ 122)
				throw new Win32Exception();

			/*** Allocate buffers *******************************************/
			var sid = new Byte[sidLength];
			// The domain length returned by the first call is used as the builder capacity.
			var domainName = new StringBuilder(domainLength);

			// lookup the SID for the account
			var result = LookupAccountName(systemName, accountName, sid, ref sidLength,
				domainName, ref domainLength, out accountType);

			// Check the result
			if (!result) throw new Win32Exception();

			// The out values are set only on success; on failure a Win32Exception carries the last
			// error.
			strDomainName = domainName.ToString();
			// The SID starts at offset zero of the byte buffer.
			return new SecurityIdentifier(sid, 0);
		}

		/// <summary>
		/// The SID_NAME_USE enumeration type contains values that specify the type of a security identifier (SID).
		/// Type name "InternalSidNameUse" changed to avoid conflict with System.Data.SqlTypes.SqlSidNameUse 
		/// </summary>
		public enum InternalSidNameUse
		{
			/// <summary>
			/// Values must match SID_NAME_USE because the native call writes them directly.
			/// </summary>
			SidTypeUser = 1, SidTypeGroup = 2, SidTypeDomain = 3, SidTypeAlias = 4, SidTypeWellKnownGroup = 5,
			SidTypeDeletedAccount = 6, SidTypeInvalid = 7, SidTypeUnknown = 8, SidTypeComputer = 9,
		}
	}
}
