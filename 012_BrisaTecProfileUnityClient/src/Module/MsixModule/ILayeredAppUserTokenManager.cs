/*
 * Declares creating, deleting, checking and counting tokens for a package under a data path.
 */
namespace BrisaTec.ProfileUnity.Client.Module.MsixModule
{
    public interface ILayeredAppUserTokenManager
    {
        void Create(string dataPath, string packageName);
        void Delete(string dataPath, string packageName);
        bool Exists(string dataPath, string packageName);
        int Count(string dataPath, string packageName);
    }
}
