/*
 * Enumerates events that can fire a trigger point, numbered 1 to 21 with no member at 0. Each
 * carries an EnumDescription whose Name matches its identifier, except PostLogin.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     TriggerPointType
    /// </summary>
    public enum TriggerPointType
    {
        /// <summary>
        /// Numbering starts at 1, so default(TriggerPointType), which is 0, is not a named member,
        /// and Enum.IsDefined returns false for it.
        /// </summary>
        [EnumDescription(Name = "ConsoleConnect", Description = "")]
        ConsoleConnect = 1,

        [EnumDescription(Name = "ConsoleDisconnect", Description = "")]
        ConsoleDisconnect = 2,

        [EnumDescription(Name = "RemoteConnect", Description = "")]
        RemoteConnect = 3,

        [EnumDescription(Name = "RemoteDisconnect", Description = "")]
        RemoteDisconnect = 4,

        /// <summary>
        /// Session events run from SessionLogon (5) to SessionRemoteControl (9) as one contiguous
        /// block, with Lock at 7 and Unlock at 8.
        /// </summary>
        [EnumDescription(Name = "SessionLogon", Description = "")]
        SessionLogon = 5,

        [EnumDescription(Name = "SessionLogoff", Description = "")]
        SessionLogoff = 6,

        [EnumDescription(Name = "SessionLock", Description = "")]
        SessionLock = 7,

        [EnumDescription(Name = "SessionUnlock", Description = "")]
        SessionUnlock = 8,

        [EnumDescription(Name = "SessionRemoteControl", Description = "")]
        SessionRemoteControl = 9,

        [EnumDescription(Name = "Interval", Description = "")]
        Interval = 10,

        [EnumDescription(Name = "IcaConnect", Description = "")]
        IcaConnect = 11,

        [EnumDescription(Name = "IcaDisconnect", Description = "")]
        IcaDisconnect = 12,

        [EnumDescription(Name = "IpAddressChange", Description = "")]
        IpAddressChange = 13,

        [EnumDescription(Name = "ServiceStart", Description = "")]
        ServiceStart = 14,

        [EnumDescription(Name = "ServiceStop", Description = "")]
        ServiceStop = 15,

        /// <summary>
        /// The PcoIp group (16 to 18) includes a Reconnect value, which the Console, Remote and Ica
        /// connect/disconnect pairs lack. Code that maps these groups one to one has an extra case
        /// here.
        /// </summary>
        [EnumDescription(Name = "PcoIpConnect", Description = "")]
        PcoIpConnect = 16,

        [EnumDescription(Name = "PcoIpReconnect", Description = "")]
        PcoIpReconnect = 17,

        [EnumDescription(Name = "PcoIpDisconnect", Description = "")]
        PcoIpDisconnect = 18,

        [EnumDescription(Name = "ProcessCreated", Description = "")]
        ProcessCreated = 19,

        [EnumDescription(Name = "ProcessDestroyed", Description = "")]
        ProcessDestroyed = 20,

        /// <summary>
        /// PostLogin (21) is the only member whose Name contains a space ("Post Login"), so it is
        /// the one value whose label differs from ToString().
        /// </summary>
        [EnumDescription(Name = "Post Login", Description = "")]
        PostLogin = 21
    }
}
