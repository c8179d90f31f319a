/*
 * Contract with the same members as IDiskPart, plus Size, which returns a long for a file. The
 * attach, format, mount and extend calls each take maxTries and sleepMs, and Expand takes its new
 * capacity in megabytes.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2
{
    public interface IVhdExeCommandV2
    {
        void Create(string file, long sizeInMb, bool typeFixed);
        void Create(string file, string parent);
        void Attach(string file, int maxTries, int sleepMs);
        char AttachAndGetDriveLetter(string file, int maxTries, int sleepMs);
        void Detach(string file);
        void Format(string file, string label, int maxTries, int sleepMs);
        void Mount(string file, string mountpoint, int maxTries, int sleepMs);
        void Unmount(string file, string mountpoint);
        void Merge(string file);
        void Compact(string file);
        void Expand(string file, long newCapacityMegabytes);
        void Extend(string file, int partNumber, int maxTries, int sleepMs);
        long Size(string file);
    }
}
