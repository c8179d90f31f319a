/*
 * Adds the read-only, read-write and LwCloud interfaces to CloudFileSystem without new members, so
 * one concrete type can be registered under all three; the constructor passes its four provider
 * file systems straight to the base.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.Win;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public class CloudFileSystemPunc : CloudFileSystem, ICloudFileSystemReadOnly, ICloudFileSystemReadWrite, ICloudFileSystemLwCloud
    {
        public CloudFileSystemPunc(IS3FileSystem s3FileSystem, IAzureFileSystem azureFileSystem, IGoogleFileSystem googleFileSystem, IWinFileSystem winFileSystem) 
            : base(s3FileSystem, azureFileSystem, googleFileSystem, winFileSystem)
        {
        }
    }
}
