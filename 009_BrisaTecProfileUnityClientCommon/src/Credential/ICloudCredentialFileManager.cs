/*
 * Contract for building CloudCredentials bundles per access mode, where azurePrimary picks the
 * primary or secondary Azure entries.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    public interface ICloudCredentialFileManager
    {
        CloudCredentials Get(bool azurePrimary);

        CloudCredentials GetReadWrite(bool azurePrimary);

        CloudCredentials GetReadOnly(bool azurePrimary);

        CloudCredentials GetLw();

        void ClearCache();
    }
}
