/*
 * Data shape for the decrypted S3 credential JSON that is stored in the registry.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3
{
    public class S3CredentialFile
    {
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string Endpoint { get; set; }
        /// <summary>
        /// Alias of Endpoint, so the JSON may use either name; serializing with Json.NET writes
        /// both names with the same value.
        /// </summary>
        public string ServiceUrl { get => Endpoint; set => Endpoint = value; }
    }
}
