/*
 * Reads and grants local security policy rights for a named account through the LSA functions in
 * advapi32. SetRight and GetRights follow the same path: resolve the account name to a SID, open
 * the local policy, then add one right or list the held rights. HasRight is built on GetRights.
 * Each method allocates and frees its own SID buffer and policy handle, so no state is shared
 * between calls beyond the log manager. Failures surface as exceptions, either directly or through
 * IfErrorThrowErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    public class LocalSecurityAuthority : ILocalSecurityAuthority
    {
        private readonly ILogManager _logManager;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool LookupAccountName(string lpSystemName, string lpAccountName, IntPtr psid, ref int cbsid, StringBuilder domainName, ref int cbdomainLength, ref int use);
        [DllImport("advapi32.dll")]
        private static extern bool IsValidSid(IntPtr pSid);
        [DllImport("advapi32.dll")]
        private static extern long LsaClose(IntPtr objectHandle);
        [DllImport("kernel32.dll")]
        private static extern int GetLastError();
        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);

        /// <summary>
        /// The functions in this block return NTSTATUS codes, not Win32 codes, so callers pass them
        /// through LsaNtStatusToWinError before checking for zero.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(ref LSA_UNICODE_STRING systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, int desiredAccess, out IntPtr policyHandle);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, IntPtr accountSid, LSA_UNICODE_STRING[] userRights, uint countOfRights);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern uint LsaEnumerateAccountRights(IntPtr policyHandle, IntPtr accountSid, out IntPtr userRightsPtr, out int countOfRights);

        [DllImport("advapi32")]
        private static extern void FreeSid(IntPtr pSid);

        public LocalSecurityAuthority(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// Grants one right, named by privilegeName, to accountName. Every nonzero error code
        /// reaches IfErrorThrowErrorMessage and is thrown, so when the method returns, the value is
        /// always 0.
        /// </summary>
        public long SetRight(string accountName, string privilegeName)
        {
            _logManager.WriteDebug("LocalSecurityAuthority.SetRight " + accountName + " " + privilegeName);
            int lastWin32Error;

            var sid = IntPtr.Zero;
            var sidSize = 0;
            var domainName = new StringBuilder();
            var domainNameSize = 0;
            var sidNameUser = 0;

            // The first lookup has a zero SID pointer and zero sizes. It fails on purpose and
            // writes back the buffer sizes the second call needs.
            LookupAccountName(string.Empty, accountName, sid, ref sidSize, domainName, ref domainNameSize, ref sidNameUser);

            // The domain buffer and the SID block are sized from what the first call reported. The
            // SID block is unmanaged memory and must be released with FreeHGlobal.
            domainName = new StringBuilder(domainNameSize);
            sid = Marshal.AllocHGlobal(sidSize);

            var lookupResult = LookupAccountName(string.Empty, accountName, sid, ref sidSize, domainName, ref domainNameSize, ref sidNameUser);
            // The error is read at once, before the logging below can change it.
            lastWin32Error = Marshal.GetLastWin32Error();

            _logManager.WriteDebug("LookupAccountName result = " + lookupResult);
            _logManager.WriteDebug("IsValidSid: " + IsValidSid(sid));
            _logManager.WriteDebug("LookupAccountName domainName: " + domainName);

            if (!lookupResult)
            {
                IfErrorThrowErrorMessage(lastWin32Error, "LookupAccountName failed: " + lastWin32Error);
            }
            else
            {
                // An empty LSA_UNICODE_STRING has a null Buffer, which makes LsaOpenPolicy open
                // the policy of the local machine.
                LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();

                var desiredAccess = (int)(
                    LSA_AccessPolicy.POLICY_AUDIT_LOG_ADMIN |
                    LSA_AccessPolicy.POLICY_CREATE_ACCOUNT |
                    LSA_AccessPolicy.POLICY_CREATE_PRIVILEGE |
                    LSA_AccessPolicy.POLICY_CREATE_SECRET |
                    LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION |
                    LSA_AccessPolicy.POLICY_LOOKUP_NAMES |
                    LSA_AccessPolicy.POLICY_NOTIFICATION |
                    LSA_AccessPolicy.POLICY_SERVER_ADMIN |
                    LSA_AccessPolicy.POLICY_SET_AUDIT_REQUIREMENTS |
                    LSA_AccessPolicy.POLICY_SET_DEFAULT_QUOTA_LIMITS |
                    LSA_AccessPolicy.POLICY_TRUST_ADMIN |
                    LSA_AccessPolicy.POLICY_VIEW_AUDIT_INFORMATION |
                    LSA_AccessPolicy.POLICY_VIEW_LOCAL_INFORMATION
                );

                // The object attributes are passed all zero because LsaOpenPolicy does not use
                // them, though it still requires the structure.
                var objectAttributes = new LSA_OBJECT_ATTRIBUTES
                {
                    Length = 0,
                    RootDirectory = IntPtr.Zero,
                    Attributes = 0,
                    SecurityDescriptor = IntPtr.Zero,
                    SecurityQualityOfService = IntPtr.Zero,
                };
                
                // LsaOpenPolicy returns an NTSTATUS, so it is converted to a Win32 code before
                // being tested against zero.
                lastWin32Error = LsaNtStatusToWinError(LsaOpenPolicy(ref systemName, ref objectAttributes, desiredAccess, out var policyHandle));

                if (lastWin32Error != 0)
                {
                    IfErrorThrowErrorMessage(lastWin32Error, "OpenPolicy failed: " + lastWin32Error);
                }
                else
                {
                    // Length is the string's byte count without a terminator, and MaximumLength
                    // adds room for one UTF-16 terminator. For example, "SeServiceLogonRight" has
                    // 19 characters, giving Length 38 and MaximumLength 40.
                    var userRights = new[]
                    {
                        new LSA_UNICODE_STRING
                        {
                            Buffer = Marshal.StringToHGlobalUni(privilegeName),
                            Length = (ushort)(privilegeName.Length * 2),
                            MaximumLength = (ushort)((privilegeName.Length + 1) * 2)
                        }
                    };

                    var lsaAddAccountRightsResult = LsaAddAccountRights(policyHandle, sid, userRights, 1);
                    
                    // The NTSTATUS is converted only when it is nonzero; on success lastWin32Error
                    // keeps the 0 left by the open step.
                    if (lsaAddAccountRightsResult != 0)
                    {
                        lastWin32Error = LsaNtStatusToWinError(lsaAddAccountRightsResult);
                        IfErrorThrowErrorMessage(lastWin32Error, "LsaAddAccountRights failed ntStatus: " + lsaAddAccountRightsResult + " winErrorCode: " + lastWin32Error);
                    }

                    LsaClose(policyHandle);
                }

                Marshal.FreeHGlobal(sid);
            }

            return lastWin32Error;
        }

        /// <summary>
        /// Returns every right assigned to accountName as a list of strings. It resolves the SID,
        /// opens the policy, and walks the array that LsaEnumerateAccountRights returns.
        /// </summary>
        public IList<string> GetRights(string accountName)
        {
            _logManager.WriteDebug("LocalSecurityAuthority.GetRights " + accountName);
            IList<string> result = new List<string>();
            var sid = IntPtr.Zero;
            var sidSize = 0;
            var domainName = new StringBuilder();
            var domainNameSize = 0;
            var sidNameUser = 0;

            // This is the same two-call sizing pattern as in SetRight: the first call only reports
            // the SID and domain buffer sizes.
            LookupAccountName(string.Empty, accountName, sid, ref sidSize, domainName, ref domainNameSize, ref sidNameUser);

            domainName = new StringBuilder(domainNameSize);
            sid = Marshal.AllocHGlobal(sidSize);

            if (!LookupAccountName(string.Empty, accountName, sid, ref sidSize, domainName, ref domainNameSize, ref sidNameUser))
            {
                var lastWin32Error = Marshal.GetLastWin32Error();
                var message = "LookupAccountName failed: " + lastWin32Error;
                throw new Win32Exception(lastWin32Error, message);
            }
            LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
            var desiredAccess = (int)(LSA_AccessPolicy.POLICY_AUDIT_LOG_ADMIN |
                                          LSA_AccessPolicy.POLICY_CREATE_ACCOUNT |
                                          LSA_AccessPolicy.POLICY_CREATE_PRIVILEGE |
                                          LSA_AccessPolicy.POLICY_CREATE_SECRET |
                                          LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION |
                                          LSA_AccessPolicy.POLICY_LOOKUP_NAMES |
                                          LSA_AccessPolicy.POLICY_NOTIFICATION |
                                          LSA_AccessPolicy.POLICY_SERVER_ADMIN |
                                          LSA_AccessPolicy.POLICY_SET_AUDIT_REQUIREMENTS |
                                          LSA_AccessPolicy.POLICY_SET_DEFAULT_QUOTA_LIMITS |
                                          LSA_AccessPolicy.POLICY_TRUST_ADMIN |
                                          LSA_AccessPolicy.POLICY_VIEW_AUDIT_INFORMATION |
                                          LSA_AccessPolicy.POLICY_VIEW_LOCAL_INFORMATION);

            var objectAttributes = new LSA_OBJECT_ATTRIBUTES
            {
                Length = 0,
                RootDirectory = IntPtr.Zero,
                Attributes = 0,
                SecurityDescriptor = IntPtr.Zero,
                SecurityQualityOfService = IntPtr.Zero,
            };
            // The open status is converted to a Win32 code. Any nonzero result throws a
            // Win32Exception that carries that code.
            var lastWin32Error2 = LsaNtStatusToWinError(LsaOpenPolicy(ref systemName, ref objectAttributes, desiredAccess, out var policyHandle));
            if (lastWin32Error2 != 0)
            {
                var message = $"OpenPolicy failed: {lastWin32Error2}.";
                throw new Win32Exception(lastWin32Error2, message);
            }

            try
            {
                // The policy handle is closed in the finally block below, whether the method
                // returns early, throws, or finishes the loop.
                lastWin32Error2 = LsaNtStatusToWinError(LsaEnumerateAccountRights(policyHandle, sid, out var ptrUserRights, out var countOfRights));

                if (lastWin32Error2 != 0)
                {
                    // Win32 code 2 (ERROR_FILE_NOT_FOUND) is treated as the account holding no
                    // rights, so an empty list is returned instead of an exception.
                    if (lastWin32Error2 == 2)
                    {
                        return new List<string>();
                    }

                    var message = $"LsaEnumerateAccountRights failed: {lastWin32Error2}";
                    throw new Win32Exception(lastWin32Error2, message);
                }

                // The array address is read as a 64-bit value in a 64-bit process, so the pointer
                // arithmetic below does not truncate high addresses.
                var currentPtr = Environment.Is64BitProcess
                    ? ptrUserRights.ToInt64()
                    : ptrUserRights.ToInt32();

                for (var index = 0; index < countOfRights; index++)
                {
                    var userRights =
                        (LSA_UNICODE_STRING)Marshal.PtrToStructure(new IntPtr(currentPtr),
                            typeof(LSA_UNICODE_STRING));
                    var right = Marshal.PtrToStringAuto(userRights.Buffer);
                    result.Add(right);

                    // The cursor advances by the marshalled size of one LSA_UNICODE_STRING. That
                    // is 8 bytes in a 32-bit process, and 16 in a 64-bit one because padding
                    // aligns Buffer to 8 bytes. So the third entry of a 64-bit array starts 32
                    // bytes past the first.
                    currentPtr += Marshal.SizeOf(userRights);
                }
            }
            finally
            {
                LsaClose(policyHandle);
            }

            Marshal.FreeHGlobal(sid);

            return result;
        }

        /// <summary>
        /// Calls GetRights and tests for privilegeName with an exact, case-sensitive string match.
        /// </summary>
        public bool HasRight(string accountName, string privilegeName)
        {
            _logManager.WriteDebug("LocalSecurityAuthority.HasRight " + accountName + " " + privilegeName);
            return GetRights(accountName).Contains(privilegeName);
        }

        /// <summary>
        /// A zero code returns without doing anything. A nonzero code is turned into the system's
        /// text through Win32Exception.Message, then thrown as a plain Exception whose message
        /// holds the caller's message, the code and that text.
        /// </summary>
        private static void IfErrorThrowErrorMessage(long exitCode, string message)
        {
            if (exitCode != 0)
            {
                var friendlyError = new Win32Exception((int)exitCode);
                var exceptionMessage = $"{message}.  Exit code was: {exitCode}.  Message was: {friendlyError.Message}.";
                throw new Exception(exceptionMessage);
            }
        }

        /// <summary>
        /// This struct matches the native counted UTF-16 string layout. Length and MaximumLength
        /// are byte counts, and Buffer need not end in a null character.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        /// <summary>
        /// The field order has to match the native structure, because the struct is passed by
        /// reference to LsaOpenPolicy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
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
        /// These are bit flags for policy access. SetRight and GetRights OR every member together
        /// and cast the result to int to use as the desired access mask.
        /// </summary>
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
    }
}
