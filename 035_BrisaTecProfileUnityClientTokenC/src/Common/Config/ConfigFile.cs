/*
 * Holds the settings that are read from and written to the XML config file. Every value, timeouts
 * included, is a string, so Map can copy each one.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Common.Config
{
    using System.Xml.Serialization;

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
