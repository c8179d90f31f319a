/*
 * Holds the merged client configuration that ClientSettingsManager.Get returns: the connection
 * strings, the license and disk modes, a multi-session flag already parsed to bool, and the
 * profile disk groups.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    public class ClientSettings
    {
        /// <summary>
        /// Groups starts as an empty list, so callers can count and iterate it without checking for
        /// null.
        /// </summary>
        public ClientSettings()
        {
            Groups = new List<ProfileDiskConfigGroup>();
        }

        public string MqConnectionString { get; set; }
        public string LicenseServerConnectionString { get; set; }
        public string FlexDiskConnectionString { get; set; }
        public string LicenseMode { get; set; }
        public bool MultiSession { get; set; }
        public string DiskMode { get; set; }
        public List<ProfileDiskConfigGroup> Groups { get; set; }
    }
}
