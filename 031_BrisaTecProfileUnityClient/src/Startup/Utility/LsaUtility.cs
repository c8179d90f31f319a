/*
 * Grants and lists Windows user rights for an account through the Local Security Authority API.
 * Both public methods first call LookupAccountName with empty buffers to learn the needed SID and
 * domain sizes. They then call it again with buffers of those sizes, open the local policy with
 * the PolicyAccess mask, and add or enumerate rights for the SID. NT status results are converted
 * to Win32 codes, and failures surface as exceptions carrying the system message for the code.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Utility
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Text;

    public class LsaUtility
    {
        /// <summary>
        /// Combines every flag of LSA_AccessPolicy: 0x0001 through 0x1000 OR'd together give
        /// 0x1FFF.
        /// </summary>
        private const int PolicyAccess = 0x1FFF;

        /// <summary>
        /// Adds one named right to the account. It returns the Win32 code of the last step checked,
        /// which on a successful grant is the 0 from opening the policy. A code different from
        /// Constants.WerSuccess at any step is thrown as an Exception rather than returned.
        /// </summary>
        public static long SetRight(string accountName, string privilegeName)
        {
            int winErrorCode;
            var sid = IntPtr.Zero;
            var sidSize = 0;
            var sbName = new StringBuilder();
            var nameSize = 0;
            var accountType = 0;

            // lookup the SID for the account.
            LookupAccountName(string.Empty, accountName, sid, ref sidSize, sbName, ref nameSize, ref accountType);

            // reallocate buffers with the required size.
            sbName = new StringBuilder(nameSize);
            // The size-only call above returns false but sets sidSize and nameSize to what is
            // needed, so these buffers are sized exactly for the second call.
            sid = Marshal.AllocHGlobal(sidSize);

            // lookup the SID for the account.
            var result = LookupAccountName(string.Empty, accountName, sid, ref sidSize, sbName, ref nameSize,
                ref accountType);
            // These diagnostics go to the console, not to a log manager.
            Console.WriteLine("LookupAccountName result = " + result);

            Console.WriteLine("IsValidSid: " + IsValidSid(sid));

            Console.WriteLine("LookupAccountName domainName: " + sbName);

            // On a failed lookup, the Win32 code is turned into an exception by
            // IfErrorThrowErrorMessage.
            if (!result)
            {
                winErrorCode = Marshal.GetLastWin32Error();
                IfErrorThrowErrorMessage(winErrorCode, "LookupAccountName failed: " + winErrorCode);
            }
            else
            {
                // An empty system name opens the local machine's policy, and the object attributes
                // are passed zeroed.
                var lsapolicyHnd = new LSA_UNICODE_STRING();
                // Get handle to lsa policy object
                int posPolicy = PolicyAccess;
                var lsaPolicyHandle = IntPtr.Zero;
                var objectAttributes = new LSA_OBJECT_ATTRIBUTES
                {
                    Length = 0,
                    RootDirectory = IntPtr.Zero,
                    Attributes = 0,
                    SecurityDescriptor = IntPtr.Zero,
                    SecurityQualityOfService = IntPtr.Zero
                };

                winErrorCode = LsaNtStatusToWinError(LsaOpenPolicy(ref lsapolicyHnd, ref objectAttributes, posPolicy,
                    out lsaPolicyHandle));
                if (winErrorCode != 0)
                {
                    IfErrorThrowErrorMessage(winErrorCode, "OpenPolicy failed: " + winErrorCode);
                }
                else
                {
                    var userRights = new[] {new LSA_UNICODE_STRING()};

                    // The right name is copied to unmanaged UTF-16. Length counts bytes without
                    // the terminator and MaximumLength counts them with it, e.g.
                    // "SeServiceLogonRight" has 19 characters, giving 38 and 40.
                    userRights[0].Buffer = Marshal.StringToHGlobalUni(privilegeName);
                    userRights[0].Length = (ushort) (privilegeName.Length * UnicodeEncoding.CharSize);
                    userRights[0].MaximumLength = (ushort) ((privilegeName.Length + 1) * UnicodeEncoding.CharSize);
                    // The count of 1 matches the single-element rights array.
                    var ntStatus = LsaAddAccountRights(lsaPolicyHandle, sid, userRights, 1);
                    if (ntStatus != 0)
                    {
                        winErrorCode = LsaNtStatusToWinError(ntStatus);
                        IfErrorThrowErrorMessage(winErrorCode,
                            "LsaAddAccountRights failed ntStatus: " + ntStatus + " winErrorCode: " + winErrorCode);
                    }

                    // The handle is closed only on the path where opening the policy succeeded.
                    LsaClose(lsaPolicyHandle);
                }
                Marshal.FreeHGlobal(sid);
            }

            return winErrorCode;
        }

        /// <summary>
        /// Returns the names of the rights held by the account, or an empty list when the account
        /// exists but holds none. A failure to look up the account, open the policy or enumerate
        /// rights throws Win32Exception.
        /// </summary>
        public IList<string> GetRights(string accountName)
        {
            IList<string> rights = new List<string>();
            var errorMessage = String.Empty;
            long winErrorCode = 0;
            var userSid = IntPtr.Zero;
            var userSidLength = 0;
            var domainName = new StringBuilder();
            var domainNameLength = 0;
            var peUse = 0;
            LookupAccountName(String.Empty, accountName, userSid, ref userSidLength, domainName, 
                ref domainNameLength, ref peUse);
            domainName = new StringBuilder(domainNameLength);
            userSid = Marshal.AllocHGlobal(userSidLength);
            // The first call only filled in the sizes; this call fills the SID and domain buffers.
            if (!LookupAccountName(String.Empty, accountName, userSid, ref userSidLength,
                domainName, ref domainNameLength, ref peUse))
            {
                winErrorCode = Marshal.GetLastWin32Error();
                errorMessage = "LookupAccountName failed: " + winErrorCode;
                throw new Win32Exception((int)winErrorCode, errorMessage);
            }
            var policySystemName = new LSA_UNICODE_STRING();
            var policyAttributes = new LSA_OBJECT_ATTRIBUTES();
            IntPtr policyHandle = IntPtr.Zero;
            IntPtr rightsListPointer = IntPtr.Zero;
            Int32 rightsCount = 0;
            policyAttributes.Length = 0;
            policyAttributes.RootDirectory = IntPtr.Zero;
            policyAttributes.Attributes = 0;
            policyAttributes.SecurityDescriptor = IntPtr.Zero;
            policyAttributes.SecurityQualityOfService = IntPtr.Zero;
            winErrorCode = LsaNtStatusToWinError(LsaOpenPolicy(ref policySystemName, ref policyAttributes, 
                PolicyAccess, out policyHandle));
            if (winErrorCode != 0)
            {
                errorMessage = String.Format("OpenPolicy failed: {0}.", winErrorCode);
                throw new Win32Exception((int)winErrorCode, errorMessage);
            }
            // The finally block closes the policy handle on every exit, including the early
            // empty-list return and thrown errors.
            try
            {
                winErrorCode = LsaNtStatusToWinError(LsaEnumerateAccountRights(policyHandle, userSid, 
                    out rightsListPointer, out rightsCount));

                if (winErrorCode != 0)
                {
                    // Account exists but no rights have been granted
                    if (winErrorCode == Constants.ErrorFileNotFound)
                    {
                        return new List<string>();
                    }

                    errorMessage = String.Format("LsaEnumerateAccountRights failed: {0}", winErrorCode);
                    throw new Win32Exception((int)winErrorCode, errorMessage);
                }

                // Walks the returned array by advancing a raw address one struct size at a time.
                // On 64-bit each element is 16 bytes (two ushorts, padding and an 8-byte pointer),
                // so the third element starts 32 bytes in.
                var marshalPointer = rightsListPointer.ToInt64();
                for (var i = 0; i < rightsCount; i++)
                {
                    var unicodeString = (LSA_UNICODE_STRING)Marshal.PtrToStructure(new IntPtr(marshalPointer),
                        typeof(LSA_UNICODE_STRING));
                    string rightString = Marshal.PtrToStringAuto(unicodeString.Buffer);
                    rights.Add(rightString);
                    marshalPointer += Marshal.SizeOf(unicodeString);
                }
            }
            finally
            {
                LsaClose(policyHandle);
            }

            Marshal.FreeHGlobal(userSid);
            return rights;
        }

        /// <summary>
        /// Returns an NTSTATUS rather than a Win32 code, so callers pass the result through
        /// LsaNtStatusToWinError.
        /// </summary>
        [DllImport("advapi32.dll", PreserveSig = true)]
        private static extern uint LsaOpenPolicy(
            ref LSA_UNICODE_STRING systemname,
            ref LSA_OBJECT_ATTRIBUTES obattrib,
            int accessmask,
            out IntPtr handle
            );

        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        private static extern uint LsaAddAccountRights(
            IntPtr PolicyHandle,
            IntPtr AccountSid,
            LSA_UNICODE_STRING[] UserRights,
            uint CountOfRights
            );

        [DllImport("advapi32")]
        public static extern void FreeSid(IntPtr pSid);

        /// <summary>
        /// CharSet.Auto binds to the Unicode entry point on current Windows, which is why
        /// StringBuilder sizes are counted in characters.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool LookupAccountName(
            string lpSystemName, string lpAccountName,
            IntPtr psid, ref int cbsid, StringBuilder domainName, 
            ref int cbdomainLength, ref int use);

        [DllImport("advapi32.dll")]
        private static extern bool IsValidSid(IntPtr pSid);

        [DllImport("advapi32.dll")]
        private static extern long LsaClose(IntPtr ObjectHandle);

        [DllImport("kernel32.dll")]
        private static extern int GetLastError();

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        [DllImport("advapi32.dll", SetLastError = true, PreserveSig = true)]
        private static extern uint LsaEnumerateAccountRights(
            IntPtr PolicyHandle, IntPtr AccountSid,
            out IntPtr UserRightsPtr, out int CountOfRights);

        // Access rights for policy object.
        [Flags]
        private enum LSA_AccessPolicy : long
        {
            POLICY_VIEW_LOCAL_INFORMATION = 0x00000001L,
            POLICY_VIEW_AUDIT_INFORMATION = 0x00000002L,
            POLICY_GET_PRIVATE_INFORMATION = 0x00000004L,
            POLICY_TRUST_ADMIN = 0x00000008L,
            POLICY_CREATE_ACCOUNT = 0x00000010L,
            POLICY_CREATE_SECRET = 0x00000020L,
            POLICY_CREATE_PRIVILEGE = 0x00000040L,
            POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080L,
            POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100L,
            POLICY_AUDIT_LOG_ADMIN = 0x00000200L,
            POLICY_SERVER_ADMIN = 0x00000400L,
            POLICY_LOOKUP_NAMES = 0x00000800L,
            POLICY_NOTIFICATION = 0x00001000L
        }

        /// <summary>
        /// Default sequential layout matches the native counted string: byte lengths first, then a
        /// pointer to the UTF-16 data.
        /// </summary>
        private struct LSA_UNICODE_STRING
        {
            public UInt16 Length;
            public UInt16 MaximumLength;
            public IntPtr Buffer;
        }

        /// <summary>
        /// Passed zeroed to LsaOpenPolicy. ObjectName is readonly and always keeps its default
        /// value.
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
        /// Throws a plain Exception that combines the caller's message, the code, and the system
        /// text Win32Exception gives for that code. A code equal to Constants.WerSuccess returns
        /// without throwing.
        /// </summary>
        private static void IfErrorThrowErrorMessage(long exitcode, string message)
        {
            if (exitcode != Constants.WerSuccess)
            {
                throw new Exception(string.Format("{0}.  Exit code was: {1}.  Message was: {2}.", message, exitcode,
                    // This prints a better message for the reason of failure (e.g.: Unknown problem: Exit code was 740.
                    // Better message: The requested operation required elevation.
                    new Win32Exception((int) exitcode).Message));
            }
        }
    }
}
