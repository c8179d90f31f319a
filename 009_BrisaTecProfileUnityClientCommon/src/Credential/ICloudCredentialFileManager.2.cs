/*
 * Contract for gathering credentials into CloudCredentials; three of the four methods take an
 * azurePrimary flag.
 */
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public interface ICloudCredentialFileManager
    {
        CloudCredentials Get(bool azurePrimary);

        CloudCredentials GetLw();

        CloudCredentials GetReadWrite(bool azurePrimary);

        CloudCredentials GetReadOnly(bool azurePrimary);
    }
}
