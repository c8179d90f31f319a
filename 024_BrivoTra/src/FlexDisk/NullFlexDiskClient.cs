/*
 * No-op client bound when disk mode isn't FlexDisk; it logs once when built, and SendUserEvent
 * always returns false without sending.
 */
using FlexDiskMessages.Vmware;
using Ninject.Extensions.Logging;

namespace BrivoTra.FlexDisk
{
    public class NullFlexDiskClient : IFlexDiskClient
    {
        private readonly ILogger _logger;

        public NullFlexDiskClient(ILogger logger)
        {
            _logger = logger;
            _logger.Info("Disk mode is not set to FlexDisk. Not using FlexDisk client.");
        }

        public bool SendUserEvent(UserStateChangeMessage eventInformation)
        {
            return false;
        }
    }
}
