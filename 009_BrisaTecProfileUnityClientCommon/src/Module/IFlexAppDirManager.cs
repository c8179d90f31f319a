/*
 * Contract for cleaning up old, mounted or all directories, and setting permissions.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Module
{
    public interface IFlexAppDirManager
    {
        void CleanupOld();
        void CleanupMount();
        void CleanupAll();
        void SetPermissions();
    }
}
