/*
 * Holds the configuration values as strings; ConfigFileManager reads and writes them as XML and
 * copies them by name onto other objects.
 */
namespace BrisaTec.ProfileUnity.Client.Startup35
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
