/*
 * Supplies ICloudFileSystemReadOnly through Ninject. It fetches read-only credentials twice, with
 * GetReadOnly(true) and GetReadOnly(false), and always builds a composite from the first set. When
 * the second set holds valid Azure credentials, it builds a second composite and returns a
 * CloudFileSystemFailToSecondary that wraps both with the log manager. Otherwise it returns the
 * first composite alone.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using Ninject;
using Ninject.Activation;
using BrisaTec.Sys.Io.Cloud.Win;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public class CloudFileSystemReadOnlyProvider : Provider<ICloudFileSystemReadOnly>
    {
        private readonly ICloudCredentialFileManager _cloudCredentialFileManager;
        private readonly ILogManager _logManager;
        private readonly ILog _log;

        public CloudFileSystemReadOnlyProvider(ICloudCredentialFileManager cloudCredentialFileManager, ILogManager logManager, ILog log)
        {
            _cloudCredentialFileManager = cloudCredentialFileManager;
            _logManager = logManager;
            _log = log;
        }

        protected override ICloudFileSystemReadOnly CreateInstance(IContext context)
        {
            return Create();
        }

        public ICloudFileSystemReadOnly Create()
        {
            CloudCredentials cloudCredentialsPrimary = _cloudCredentialFileManager.GetReadOnly(true);
            CloudCredentials cloudCredentialsSecondary = _cloudCredentialFileManager.GetReadOnly(false);

            CloudFileSystemPunc cloudFileSystemPunc = CloudFileSystemProvider.BuildPunc(cloudCredentialsPrimary, _log);

            // Only the Azure validity of the second set is checked; S3 or Google credentials in
            // that set never cause wrapping.
            if (cloudCredentialsSecondary.ValidAzureCreds())
            {
                ICloudFileSystem cloudFileSystemSecondary = cloudCredentialsSecondary.ValidAzureCreds() ? CloudFileSystemProvider.BuildPunc(cloudCredentialsSecondary, _log) : null;
                return new CloudFileSystemFailToSecondary(cloudFileSystemPunc, cloudFileSystemSecondary, _logManager);
            }

            return cloudFileSystemPunc;
        }
    }
}
