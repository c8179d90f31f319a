/*
 * Lists the session, connection, service, process and login events that the command service
 * exchanges inside data contracts, numbered 1 to 22 with no gaps. Each EnumMember Value is spelled
 * out and equals the member name, so the serialized text is the name. Renaming a member in code
 * keeps its wire text, but editing a Value changes what is written and what can be read back.
 */
using System.Runtime.Serialization;

namespace BrisaTec.ProfileUnity.Client.Common.CmdService
{
    [DataContract]
    public enum EventType
    {
        /// <summary>
        /// Numbering starts at 1, so default(EventType), which is 0, matches no member and has no
        /// EnumMember text to serialize.
        /// </summary>
        [EnumMember(Value = "ConsoleConnect")]
        ConsoleConnect = 1,
        
        [EnumMember(Value = "ConsoleDisconnect")]
        ConsoleDisconnect = 2,

        [EnumMember(Value = "RemoteConnect")]
        RemoteConnect = 3,

        [EnumMember(Value = "RemoteDisconnect")]
        RemoteDisconnect = 4,

        [EnumMember(Value = "SessionLogon")]
        SessionLogon = 5,

        [EnumMember(Value = "SessionLogoff")]
        SessionLogoff = 6,

        [EnumMember(Value = "SessionLock")]
        SessionLock = 7,

        [EnumMember(Value = "SessionUnlock")]
        SessionUnlock = 8,

        [EnumMember(Value = "SessionRemoteControl")]
        SessionRemoteControl = 9,
        
        [EnumMember(Value = "Interval")]
        Interval = 10,

        [EnumMember(Value = "IcaConnect")]
        IcaConnect = 11,

        [EnumMember(Value = "IcaDisconnect")]
        IcaDisconnect = 12,

        [EnumMember(Value = "IpAddressChange")]
        IpAddressChange = 13,

        [EnumMember(Value = "ServiceStart")]
        ServiceStart = 14,
        
        [EnumMember(Value = "ServiceStop")]
        ServiceStop = 15,
        
        [EnumMember(Value = "PcoIpConnect")]
        PcoIpConnect = 16,
        
        [EnumMember(Value = "PcoIpReconnect")]
        PcoIpReconnect = 17,
        
        [EnumMember(Value = "PcoIpDisconnect")]
        PcoIpDisconnect = 18,
        
        [EnumMember(Value = "ProcessCreated")]
        ProcessCreated = 19,
        
        [EnumMember(Value = "ProcessDestroyed")]
        ProcessDestroyed = 20,
        
        [EnumMember(Value = "PostLogin")]
        PostLogin = 21,

        // A job the client writes for a disk mounted on demand (012 VirtualDisks).
        [EnumMember(Value = "Manual")]
        Manual = 22,
    }
}
