/*
 * JobType tells trigger jobs from virtual disk jobs; EventType lists the events a job can react
 * to, numbered 1 to 21.
 */
using BrisaTec.ProfileUnity.Client.Common.CmdService;

namespace BrisaTec.ProfileUnity.Client.CmdService.Model
{
    enum JobType
    {
        Trigger,
        VirtualDisk
    }

    enum EventType
    {
        /// <summary>
        /// Numbering starts at 1, so default(EventType), which is 0, matches no named member and an
        /// unset value is recognisable.
        /// </summary>
        ConsoleConnect = 1,
        ConsoleDisconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLogon = 5,
        SessionLogoff = 6,
        SessionLock = 7,
        SessionUnlock = 8,
        SessionRemoteControl = 9,
        Interval = 10,
        IcaConnect = 11,
        IcaDisconnect = 12,
        IpAddressChange = 13,
        ServiceStart = 14,
        ServiceStop = 15,
        PcoIpConnect = 16,
        PcoIpReconnect = 17,
        PcoIpDisconnect = 18,
        ProcessCreated = 19,
        ProcessDestroyed = 20,
        PostLogin = 21
    }
}
