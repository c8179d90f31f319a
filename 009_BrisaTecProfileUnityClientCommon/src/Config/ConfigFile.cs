/*
 * Holds the settings file's values, all as strings, because ConfigFileManager.Map copies only
 * string properties.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Config
{
    public class ConfigFile
    {
        public string LogLevel { get; set; }

        public string LogPath { get; set; }

        public string S3ReadWriteTimeoutMs { get; set; }

        public string S3TimeoutMs { get; set; }
    }
}
