/*
 * Contract for Google credentials: building configuration and credential objects, reading one
 * registry key, and converting credential files to and from plain or encrypted JSON. Unlike the
 * Azure contract, it has no primary flag, no registry read without a key, and no cache reset.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Google;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.Google
{
    public interface IGoogleCredentialFileManager
    {
        GoogleConfiguration GetConfiguration();

        GoogleCredential GetCredential();

        GoogleCredentialFile ReadFromRegistry(string key);

        GoogleCredentialFile FromJson(string data);

        GoogleCredentialFile FromJsonEncrypted(string data);

        string ToJson(GoogleCredentialFile s3Credential);

        string ToJsonEncrypted(GoogleCredentialFile s3Credential);
    }
}
