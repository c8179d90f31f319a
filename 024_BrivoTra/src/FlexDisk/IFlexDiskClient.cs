/*
 * Sends a user state change message and reports whether it was delivered.
 */
using FlexDiskMessages.Vmware;

namespace BrivoTra.FlexDisk
{
    public interface IFlexDiskClient
    {
        bool SendUserEvent(UserStateChangeMessage eventInformation);
    }
}
