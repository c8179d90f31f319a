/*
 * Declares an event for network address changes and a check whether an IP address string is
 * ignored; the enum names three change kinds.
 */
using System;
using BrisaTec.ProfileUnity.Client.CmdService.Model;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    enum NetworkAddressChangeType
    {
        Added,
        Removed,
        Changed
    }

    interface INetworkChangeService
    {
        event EventHandler<NetworkAddressChangedEventArgs> NetworkAddressChanged;
        bool IsIgnoredIpAddress(string ipAddress);
    }
}
