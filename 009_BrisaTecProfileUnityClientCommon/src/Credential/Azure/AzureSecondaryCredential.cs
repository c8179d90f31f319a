/*
 * Adds nothing to AzureCredential; AzureSecondaryCredentialProvider supplies it as a separate
 * type.
 */
using BrisaTec.Sys.Io.Cloud.Azure;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Azure
{
    public class AzureSecondaryCredential : AzureCredential
    {
    }
}
