/*
 * Holds the credentials JSON string that is stored, encrypted, in the registry.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Credential.Google
{
    public class GoogleCredentialFile
    {
        public string CredentialsJson { get; set; }
    }
}
