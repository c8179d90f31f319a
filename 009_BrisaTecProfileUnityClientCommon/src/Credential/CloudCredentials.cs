/*
 * Carries one credential and one configuration for each of S3, Azure and Google, and checks
 * whether the Azure part has something to authenticate with.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public class CloudCredentials
    {
        public S3Credential S3Credential { get; set; }

        public S3Configuration S3Configuration { get; set; }

        public AzureCredential AzureCredential { get; set; }

        public AzureConfiguration AzureConfiguration { get; set; }

        public GoogleCredential GoogleCredential { get; set; }

        public GoogleConfiguration GoogleConfiguration { get; set; }
        
        public bool ValidAzureCreds()
        {
            return ValidAzureCreds(AzureCredential);
        }

        public static bool ValidAzureCreds(AzureCredential azureCredential)
        {
            // Valid when the credential exists and has an account key or a SAS URI; this check
            // tests only for null.
            return azureCredential != null && (azureCredential.AccountKey != null || azureCredential.AzureSasUri != null);
        }
    }
}
