/*
 * Contract for the diskpart-backed virtual disk operations, so VhdExeCommandV2 can take the
 * diskpart layer by interface. RunDiskPart also accepts any caller-built script.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IDiskPart
    {
        void Attach(string file);
        void Compact(string file);
        void Create(string file, long sizeInMb, bool typeFixed);
        void Create(string file, string parent);
        void Detach(string file);
        void Format(string file, string label);
        void Merge(string file);
        void Mount(string file, string mountpoint);
        void RunDiskPart(string[] cmds);
        void Unmount(string file);
    }
}
