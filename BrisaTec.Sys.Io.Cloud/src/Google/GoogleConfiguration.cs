namespace BrisaTec.Sys.Io.Cloud.Google
{
    /// <summary>
    /// Google Cloud Storage settings: none so far. The service address is Google's, or the
    /// storage emulator's named by the STORAGE_EMULATOR_HOST environment variable (host:port).
    /// </summary>
    public class GoogleConfiguration
    {
    }
}
