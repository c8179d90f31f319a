/*
 * Holds the settings that are read from and written to the XML config file. All seven properties
 * are strings, even the ones whose names end in Ms, so the mapper can copy each one by name.
 */
using System.ComponentModel.Design;
using System.Xml.Serialization;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.AppV.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.AppV.Common.Config
{
    public class ConfigFile
    {
        public string LogLevel { get; set; }

        public string LogPath { get; set; }

        public string S3ServiceUrl { get; set; }

        public string S3ReadWriteTimeoutMs { get; set; }

        public string S3TimeoutMs { get; set; }

        public string AzureEndpointSuffix { get; set; }

        public string AzureEndpointProtocol { get; set; }
    }
}
