/*
 * Supplies S3Credential to the Ninject kernel by calling the manager's GetCredential, which
 * returns the cached registry credential, or a NullS3Credential when none is stored.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3
{
    public class S3CredentialProvider : Provider<S3Credential>
    {
        private readonly IS3CredentialFileManager _s3CredentialFileManager;

        public S3CredentialProvider(IS3CredentialFileManager s3CredentialFileManager)
        {
            _s3CredentialFileManager = s3CredentialFileManager;
        }

        protected override S3Credential CreateInstance(IContext context)
        {
            return _s3CredentialFileManager.GetCredential();
        }
    }
}
