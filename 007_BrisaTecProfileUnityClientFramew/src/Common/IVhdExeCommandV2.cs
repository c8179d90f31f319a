/*
 * Contract for virtual disk operations with file checks. CreateChild builds a differencing disk
 * from an existing parent, and Size reports the disk file's size.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IVhdExeCommandV2
    {
        void Attach(string file);
        void Compact(string file);
        void Create(string file, long sizeInMb, bool typeFixed);
        void CreateChild(string parent, string file);
        void Detach(string file);
        void Format(string file, string label);
        void Merge(string file);
        void Mount(string file, string mountpoint);
        long Size(string file);
        void Unmount(string file);
    }
}
