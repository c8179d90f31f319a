namespace BrisaTec.Sys.Io.Cloud.Azure
{
    /// <summary>
    /// How the blob service is reached. With UseSas the credential's SAS URI is used, else the
    /// account key at {EndpointProtocol}://{account}.blob.{EndpointSuffix} (https and
    /// core.windows.net when unset); a suffix whose host is an IP address (a storage emulator)
    /// is addressed path-style, {EndpointProtocol}://{EndpointSuffix}/{account}. Zero leaves a
    /// transfer setting at the SDK's default.
    /// </summary>
    public class AzureConfiguration
    {
        public bool UseSas { get; set; }

        public string EndpointProtocol { get; set; }

        public string EndpointSuffix { get; set; }

        public int MaximumConcurrency { get; set; }

        public int InitialTransferSizeMb { get; set; }

        public int MaximumTransferSizeMb { get; set; }
    }
}
