using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// Maps a drive letter to a UNC share and removes it again (mpr.dll), so the free space of a
    /// share can be read through DriveInfo.
    /// </summary>
    internal static class NetworkDrive
    {
        private const int RESOURCETYPE_DISK = 1;
        private const int CONNECT_UPDATE_PROFILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        /// <summary>Maps "letter:" to networkPath with the current user's credentials; throws on failure.</summary>
        public static void MapNetworkDrive(string letter, string networkPath)
        {
            var netResource = new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpLocalName = letter + ":", lpRemoteName = networkPath };
            var result = WNetAddConnection2(netResource, null, null, 0);
            if (result != 0)
            {
                throw new Win32Exception(result, $"Unable to map {letter}: to {networkPath}");
            }
        }

        /// <summary>Removes the mapping of "letter:"; force also closes open files on it.</summary>
        public static void DisconnectNetworkDrive(string letter, bool force)
        {
            var result = WNetCancelConnection2(letter + ":", CONNECT_UPDATE_PROFILE, force);
            if (result != 0)
            {
                throw new Win32Exception(result, $"Unable to disconnect {letter}:");
            }
        }
    }
}
