/*
 * Data shape for stored Azure credentials: account name and key, a SAS URI, and endpoint details.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Credential.Azure
{
    public class AzureCredentialFile
    {
        public string AccountName { get; set; }
        public string AccountKey { get; set; }
        public string AzureSasUri { get; set; }
        public string Endpoint { get; set; }
        /// <summary>
        /// Alias of Endpoint; both names read and write the same value.
        /// </summary>
        public string EndpointSuffix { get => Endpoint; set => Endpoint = value; }

        public string EndpointProtocol { get; set; }
    }
}
