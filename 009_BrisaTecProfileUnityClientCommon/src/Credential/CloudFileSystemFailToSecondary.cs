/*
 * Composes a whole ICloudFileSystem from a primary and a secondary one, routing Directory and File
 * through the fail-to-secondary wrappers while Path comes from the primary alone. It also
 * implements the read-only and read-write interfaces, so it can be registered for either role.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public class CloudFileSystemFailToSecondary : ICloudFileSystem, ICloudFileSystemReadWrite, ICloudFileSystemReadOnly
    {
        private readonly ICloudFileSystem _cloudFileSystemPrimary;
        private readonly ICloudFileSystem _cloudFileSystemSecondary;
        private readonly ICloudDirectory _cloudDirectoryFailToSecondary;
        private readonly ICloudFile _cloudFileFailToSecondary;
        private readonly ILogManager _logManager;

        public CloudFileSystemFailToSecondary(ICloudFileSystem cloudFileSystemPrimary, ICloudFileSystem cloudFileSystemSecondary, ILogManager logManager)
        {
            _cloudFileSystemPrimary = cloudFileSystemPrimary;
            _cloudFileSystemSecondary = cloudFileSystemSecondary;
            _logManager = logManager;

            // Both wrappers are built once here and share the same primary, secondary and log
            // manager. The Directory and File getters return these same instances on every access.
            _cloudDirectoryFailToSecondary = new CloudDirectoryFailToSecondary(_cloudFileSystemPrimary, _cloudFileSystemSecondary, _logManager);
            _cloudFileFailToSecondary = new CloudFileFailToSecondary(_cloudFileSystemPrimary, _cloudFileSystemSecondary, _logManager);
        }

        public ICloudDirectory Directory
        {
            get { return _cloudDirectoryFailToSecondary; }
        }

        public ICloudFile File
        {
            get { return _cloudFileFailToSecondary; }
        }

        public ICloudPath Path
        {
            // Path has no secondary fallback: it is always the primary's object.
            get { return _cloudFileSystemPrimary.Path; }
        }

        /// <summary>
        /// The four provider-specific properties throw NotSupportedException on any read, so
        /// callers must go through Directory, File or Path.
        /// </summary>
        public IS3FileSystem S3FileSystem => throw new System.NotSupportedException("CloudFileSystemFailToSecondary does not support property S3FileSystem");
        public IAzureFileSystem AzureFileSystem => throw new System.NotSupportedException("CloudFileSystemFailToSecondary does not support property AzureFileSystem");
        public IGoogleFileSystem GoogleFileSystem => throw new System.NotSupportedException("CloudFileSystemFailToSecondary does not support property GoogleFileSystem");
        public IWinFileSystem WinFileSystem => throw new System.NotSupportedException("CloudFileSystemFailToSecondary does not support property WinFileSystem");
    }
}
