/*
 * Contract for AzureCredentialFileManager. The primary flag chooses the primary or secondary
 * registry value, and ClearCache drops cached primary results.
 */
using BrisaTec.Sys.Io.Cloud.Azure;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Azure
{
    public interface IAzureCredentialFileManager
    {
        AzureConfiguration GetConfiguration(bool primary);

        AzureCredential GetCredential(bool primary);

        AzureCredentialFile ReadFromRegistry(string key, bool primary);

        AzureCredentialFile ReadFromRegistry(bool primary);

        AzureCredentialFile FromJson(string data);

        AzureCredentialFile FromJsonEncrypted(string data);

        string ToJson(AzureCredentialFile s3Credential);

        string ToJsonEncrypted(AzureCredentialFile s3Credential);

        void ClearCache();
    }
}
