/*
 * Supplies S3Configuration to the Ninject kernel: each CreateInstance call asks the injected
 * credential file manager for the configuration it builds from registry, settings and defaults.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3
{
    public class S3ConfigurationProvider : Provider<S3Configuration>
    {
        private readonly IS3CredentialFileManager _s3CredentialFileManager;

        public S3ConfigurationProvider(IS3CredentialFileManager s3CredentialFileManager)
        {
            _s3CredentialFileManager = s3CredentialFileManager;
        }

        protected override S3Configuration CreateInstance(IContext context)
        {
            return _s3CredentialFileManager.GetConfiguration();
        }
    }
}
