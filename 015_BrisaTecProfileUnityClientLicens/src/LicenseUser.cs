/*
 * Carries one session's user and machine identity for licensing: who is signed in, on which
 * computer, whether it has a battery, and when it was built.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public class LicenseUser
    {
        public int SessionId { get; set; }
        public string UserSid { get; set; }
        /// <summary>
        /// LicenseUserManager.Create copies Upn here after the third-party adjustment, so this
        /// keeps the first resolved value even if Upn changes later.
        /// </summary>
        public string InitialUpn { get; set; }
        public string Upn { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public UserType UserType { get; set; }
        public string ComputerName { get; set; }
        public string ComputerBiosUuid { get; set; }
        public bool IsLaptop { get; set; }
        public string Tag { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
