/*
 * Holds a user-and-machine record with paired current and updated SID and user-name fields, and
 * renders it as one log-friendly line.
 */
using System;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public class LicenseUserUpdate
    {
        public string ComputerName { get; set; }
        public string ComputerBiosUuid { get; set; }
        public string Domain { get; set; }
        public string UserSid { get; set; }
        public string UserName { get; set; }
        public string UserSidUpdate { get; set; }
        public string UserNameUpdate { get; set; }
        public bool IsLaptop { get; set; }
        public string Tag { get; set; }
        public DateTime Timestamp { get; set; }
        public int SessionId { get; set; }
        public string Uuid { get; set; }
        public bool IsDomainUser { get; set; }
        public string GetWorkgroup { get; set; }
        public bool HasBattery { get; set; }

        /// <summary>
        /// Produces 'sid [session]: user - computer - domain - biosUuid - hasBattery -
        /// UserSidUpdate x - UserNameUpdate y - yyyy-MM-dd HH:mm:ss'. Null strings append nothing,
        /// so missing parts leave empty gaps. IsLaptop, Tag, Uuid, IsDomainUser and GetWorkgroup
        /// are not printed.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder(UserSid)
                .Append(" [").Append(SessionId).Append("]: ")
                .Append(UserName)
                .Append(" - ").Append(ComputerName)
                .Append(" - ").Append(Domain)
                .Append(" - ").Append(ComputerBiosUuid)
                .Append(" - ").Append(HasBattery)
                .Append(" - ").Append("UserSidUpdate ").Append(UserSidUpdate)
                .Append(" - ").Append("UserNameUpdate ").Append(UserNameUpdate)
                .Append(" - ").Append(string.Format("{0:yyyy-MM-dd HH:mm:ss}", Timestamp))
                .ToString();
        }
    }
}
