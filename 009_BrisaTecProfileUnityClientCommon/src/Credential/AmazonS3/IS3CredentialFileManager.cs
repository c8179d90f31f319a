/*
 * Defines loading S3 configuration and credentials, reading credential files from the registry,
 * and converting them to and from plain or encrypted JSON.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3
{
    public interface IS3CredentialFileManager
    {
        S3Configuration GetConfiguration();

        S3Configuration GetDefaultConfiguration();

        S3Credential GetCredential();

        /// <summary>
        /// There are two registry reads: one reads a caller-given key, and the other takes no key.
        /// </summary>
        S3CredentialFile ReadFromRegistry(string key);

        S3CredentialFile ReadFromRegistry();

        S3CredentialFile FromJson(string data);

        S3CredentialFile FromJsonEncrypted(string data);

        string ToJson(S3CredentialFile s3Credential);

        string ToJsonEncrypted(S3CredentialFile s3Credential);
    }
}
