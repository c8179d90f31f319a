using System;

namespace FlexDiskMessages.Vmware
{
    /// <summary>
    /// A user's (or, MachineLevel, the machine's) log on (Connected) or log off, as sent to FlexDisk.
    /// </summary>
    public class UserStateChangeMessage
    {
        public bool Connected { get; set; }
        public bool InsideGuestSourced { get; set; }
        public string UserSid { get; set; }
        public string UserName { get; set; }
        public string MachineName { get; set; }
        public string HostName { get; set; }
        public DateTime EventTime { get; set; }
        public string MachineId { get; set; }
        public string VcServerName { get; set; }
        public bool MachineLevel { get; set; }
    }
}
