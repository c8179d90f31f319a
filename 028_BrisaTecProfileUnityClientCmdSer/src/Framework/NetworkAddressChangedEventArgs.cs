using System;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    /// <summary>
    /// One IPv4 address that was added, removed or changed on a network interface.
    /// </summary>
    internal class NetworkAddressChange
    {
        public NetworkAddressChangeType Type { get; set; }
        public string Name { get; set; }
        public string OldAddress { get; set; }
        public string NewAddress { get; set; }

        public override string ToString()
        {
            return $"{Type} {Name}: '{OldAddress}' -> '{NewAddress}'";
        }
    }

    /// <summary>
    /// The address changes of one network change notification.
    /// </summary>
    internal class NetworkAddressChangedEventArgs : EventArgs
    {
        public NetworkAddressChangedEventArgs(List<NetworkAddressChange> changes)
        {
            Changes = changes;
        }

        public List<NetworkAddressChange> Changes { get; }
    }
}
