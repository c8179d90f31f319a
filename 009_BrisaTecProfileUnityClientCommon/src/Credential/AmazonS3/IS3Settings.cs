/*
 * The two timeout names match ConfigFile properties, which Map copies by name.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3
{
    public interface IS3Settings
    {
        string S3ServiceUrl { get; }
        
        string S3ReadWriteTimeoutMs { get; }

        string S3TimeoutMs { get; }
    }
}
