/*
 * Settings holder that ConfigFileManager reads from and writes to XML. Each of its seven values is
 * a string, timeouts included, and Map copies only the non-blank ones.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Config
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
