/*
 * Tracks the IPv4 addresses of running Ethernet and Wi-Fi adapters and reports differences as
 * events. Adding the first handler takes a baseline snapshot and hooks the system address-change
 * notification. Each notification rescans under a lock, diffs the result against the baseline,
 * stores the new scan and raises the event when the diff is not empty. Removing the last handler
 * unhooks the notification. A separate check masks an address against reserved prefixes to decide
 * whether it is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using BrisaTec.ProfileUnity.Client.CmdService.Framework.Extensions;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using NetworkInterfaceType = System.Net.NetworkInformation.NetworkInterfaceType;
using OperationalStatus = System.Net.NetworkInformation.OperationalStatus;
using UnicastIPAddressInformation = System.Net.NetworkInformation.UnicastIPAddressInformation;
using NetworkAddressChangedEventHandler = System.Net.NetworkInformation.NetworkAddressChangedEventHandler;
using NetworkChange = System.Net.NetworkInformation.NetworkChange;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    internal class NetworkChangeService : INetworkChangeService
    {
        /// <summary>
        /// Static, so callbacks from every instance of this class run one at a time on one lock.
        /// </summary>
        private static readonly object Locker = new object();

        private EventHandler<NetworkAddressChangedEventArgs> _networkAddressChanged;
        /// <summary>
        /// Scan from the previous pass, keyed as built in GetIpAddresses, and the baseline for the
        /// next diff.
        /// </summary>
        private Dictionary<string, string> _oldIpAddresses;

        public event EventHandler<NetworkAddressChangedEventArgs> NetworkAddressChanged
        {
            add
            {
                // A null delegate means no handlers yet, so the baseline is taken before hooking
                // the system event and the first callback always has something to compare against.
                if (_networkAddressChanged == null)
                {
                    // First time called, subscribe
                    _oldIpAddresses = GetIpAddresses();
                    NetworkChange.NetworkAddressChanged += NetworkAddressChangedCallback;
                }

                _networkAddressChanged += value;
            }
            remove
            {
                _networkAddressChanged -= value;

                // The stored snapshot is kept here, but a later first subscriber replaces it
                // before hooking again.
                if (_networkAddressChanged == null)
                {
                    // No more event handlers, unsubscribe
                    NetworkChange.NetworkAddressChanged -= NetworkAddressChangedCallback;
                }
            }
        }

        /// <summary>
        /// Returns true for input it cannot judge: null, empty or unparseable text, or a family
        /// other than IPv4 and IPv6. Otherwise the address bytes are tested against each family's
        /// reserved prefixes.
        /// </summary>
        public bool IsIgnoredIpAddress(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress)) return true;
            var success = IPAddress.TryParse(ipAddress, out var parsedIpAddress);
            if (!success) return true;

            var ipAddressBytes = parsedIpAddress.GetAddressBytes();

            if (parsedIpAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                // Ignore on IPv4
                if (IsIpAddressInRange(ipAddressBytes, "169.254.0.0/16")) return true;
                if (IsIpAddressInRange(ipAddressBytes, "127.0.0.0/8")) return true;

                return false;
            }

            // Unspecified ::, loopback ::1 and the documentation prefix 2001:db8::/32; a /128
            // range matches one exact address.
            if (parsedIpAddress.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // Ignore on IPv6
                if (IsIpAddressInRange(ipAddressBytes, "::/128")) return true;
                if (IsIpAddressInRange(ipAddressBytes, "::1/128")) return true;
                if (IsIpAddressInRange(ipAddressBytes, "2001:db8::/32")) return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Callback for network address change events. Compares old IP addresses to new IP addresses. If differences, raises changed event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkAddressChangedCallback(object sender, EventArgs e)
        {
            lock (Locker)
            {
                var oldIpAddresses = _oldIpAddresses;
                var ipAddresses = GetIpAddresses();

                // The numeric Type of each diff entry is cast to NetworkAddressChangeType, so the
                // two enums need matching values.
                var changes = oldIpAddresses.DetermineChanges(ipAddresses).Select(x =>
                {
                    return new NetworkAddressChange
                    {
                        Type = (NetworkAddressChangeType)x.Type,
                        Name = x.Key,
                        OldAddress = x.OldValue,
                        NewAddress = x.NewValue
                    };
                }).ToList();

                // Replaced even when nothing changed, so the next notification diffs against the
                // latest scan.
                _oldIpAddresses = ipAddresses;

                // A notification whose rescan matches the baseline raises nothing.
                if (changes.Count > 0)
                {
                    // Raised while the lock is held, so handlers run one at a time and a slow
                    // handler delays later callbacks.
                    RaiseNetworkAddressChangedEvent(new NetworkAddressChangedEventArgs(changes));
                }
            }
        }

        /// <summary>
        /// Raises a <see cref="NetworkAddressChanged"/> event with network address changed event arguments.
        /// </summary>
        /// <param name="e"></param>
        private void RaiseNetworkAddressChangedEvent(NetworkAddressChangedEventArgs e)
        {
            // Does nothing when no handler is attached.
            _networkAddressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Gets the IPv4 addresses of the operational Ethernet and wireless network interfaces.
        /// </summary>
        internal static Dictionary<string, string> GetIpAddresses()
        {
            // The running index is put in front of the adapter name, so an adapter with several
            // IPv4 addresses gets distinct keys, e.g. "0 Ethernet" and "1 Ethernet". Keys depend
            // on the order of an adapter's own addresses, so a reordering there shows up as changes.
            var index = 0;
            var ipAddresses = new Dictionary<string, string>();

            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Adapters that are not up, and every type other than Wi-Fi and Ethernet, are
                // skipped.
                if (networkInterface.OperationalStatus != OperationalStatus.Up) continue;
                if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet) continue;

                index = 0;

                foreach (var ipAddress in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    // IPv6 entries are skipped and do not advance the index.
                    if (ipAddress.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    ipAddresses.Add(index++ + " " + networkInterface.Name, ipAddress.Address.ToString());
                }
            }

            return ipAddresses;
        }

        /// <summary>
        /// Splits the range into address and prefix length, builds a mask of prefix leading one
        /// bits in network byte order, and reports whether the masked address equals the range
        /// address. Returns false on null bytes or a malformed range.
        /// </summary>
        private static bool IsIpAddressInRange(byte[] ipAddressBytes, string reservedIpAddress)
        {
            if (string.IsNullOrEmpty(reservedIpAddress)) return false;
            if (ipAddressBytes == null) return false;

            var reservedParts = reservedIpAddress.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (reservedParts.Length != 2) return false;

            var success = IPAddress.TryParse(reservedParts[0], out var reservedIpAddressObject);
            if (!success) return false;
            var reservedIpAddressBytes = reservedIpAddressObject.GetAddressBytes();
            if (!int.TryParse(reservedParts[1], out var reservedCidr))
            {
                // Entire IP address
                reservedCidr = 0;
            }

            byte[] subnetMask;

            if (reservedIpAddressObject.AddressFamily == AddressFamily.InterNetwork)
            {// IPv4
                // For /16, UInt32.MaxValue >> 16 is 0x0000FFFF and its inverse 0xFFFF0000; on a
                // little-endian machine GetBytes gives 00 00 FF FF, reversed to FF FF 00 00.
                subnetMask = Enumerable.Reverse(BitConverter.GetBytes(~(UInt32.MaxValue >> reservedCidr))).ToArray();
            }
            else if (reservedIpAddressObject.AddressFamily == AddressFamily.InterNetworkV6)
            {
                // IPv6
                var subnetMaskBitArray = new System.Collections.BitArray(128, false);
                // Shifting an all-false array with true fill sets the top prefix indices, e.g. 96
                // to 127 for /32.
                ShiftRight(subnetMaskBitArray, reservedCidr, true);
                // Those indices pack into bytes 12 to 15 as 0xFF, and reversing moves them to
                // bytes 0 to 3. For /4, indices 124 to 127 set bits 4 to 7 of byte 15, which
                // becomes 0xF0 at byte 0.
                subnetMask = ConvertToByteArray(subnetMaskBitArray).Reverse().ToArray();
            }
            else
            {
                // Family not supported
                return false;
            }

            var ignore = true;

            for (var i = 0; i < reservedIpAddressBytes.Length; i++)
            {
                ignore &= ((byte)(ipAddressBytes[i] & subnetMask[i]) == reservedIpAddressBytes[i]);
            }

            return ignore;
        }

        /// <summary>
        /// Moves each bit shiftN places toward index 0, then writes fillValue into the last shiftN
        /// places.
        /// </summary>
        private static void ShiftRight(System.Collections.BitArray bitArray, int shiftN, bool fillValue)
        {
            for (var i = shiftN; i < bitArray.Count; i++)
            {
                bitArray[i - shiftN] = bitArray[i];
            }

            for (var i = bitArray.Count - shiftN; i < bitArray.Count; i++)
            {
                bitArray[i] = fillValue;
            }
        }

        /// <summary>
        /// Bit i goes to byte i / 8 at bit position i % 8, least significant first; the length
        /// rounds up, so 128 bits give 16 bytes.
        /// </summary>
        private static IEnumerable<byte> ConvertToByteArray(System.Collections.BitArray bitArray)
        {
            var numBytes = (bitArray.Length + 7) / 8;
            var bytes = new byte[numBytes];
            var byteIndex = 0;
            var bitIndex = 0;

            for (var i = 0; i < bitArray.Length; i++)
            {
                if (bitArray[i])
                    bytes[byteIndex] |= (byte)(1 << bitIndex);

                bitIndex++;

                if (bitIndex == 8)
                {
                    bitIndex = 0;
                    byteIndex++;
                }
            }

            return bytes;
        }
    }
}
