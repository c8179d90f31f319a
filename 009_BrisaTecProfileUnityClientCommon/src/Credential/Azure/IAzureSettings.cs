/*
 * Supplies fallback endpoint values to AzureCredentialFileManager; its three integer limits are
 * always used as they stand.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Credential.Azure
{
    public interface IAzureSettings
    {
        string AzureEndpointSuffix { get; }
        
        string AzureEndpointProtocol { get; }
        
        int AzureMaximumConcurrency { get; }
        
        int AzureInitialTransferSizeMb { get; }
        
        int AzureMaximumTransferSizeMb { get; }
    }
}
