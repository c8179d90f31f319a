/*
 * Supplies ICloudFileSystemLwCloud through Ninject. It fetches credentials from the cloud
 * credential manager's GetLw and passes them to CloudFileSystemProvider.BuildPunc, which wires S3,
 * Azure, Google and Windows file systems into one composite. Create is public so callers can build
 * an instance outside the container, and every call builds new objects.
 */
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;
using Ninject;
using Ninject.Activation;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public class CloudFileSystemLwCloudProvider : Provider<ICloudFileSystemLwCloud>
    {
        private readonly ICloudCredentialFileManager _cloudCredentialFileManager;
        private readonly ILog _log;

        public CloudFileSystemLwCloudProvider(ICloudCredentialFileManager cloudCredentialFileManager, ILog log)
        {
            _cloudCredentialFileManager = cloudCredentialFileManager;
            _log = log;
        }

        protected override ICloudFileSystemLwCloud CreateInstance(IContext context)
        {
            return Create();
        }

        public ICloudFileSystemLwCloud Create()
        {
            CloudCredentials cloudCredentials = _cloudCredentialFileManager.GetLw();

            return CloudFileSystemProvider.BuildPunc(cloudCredentials, _log);
        }
    }
}
