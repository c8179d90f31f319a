/*
 * Contract to mount a CIM path under a GUID at a mount path, and to unmount it.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface ICimExeCommand
    {
        void Mount(string cimPath, string guid, string mountPath);
        void Unmount(string cimPath, string guid);
    }
}
