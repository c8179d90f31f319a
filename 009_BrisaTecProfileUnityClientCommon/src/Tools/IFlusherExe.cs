/*
 * Contract to flush a mounted VHD path or a user's registry by SID.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    public interface IFlusherExe
    {
        void FlushMountPoint(string vhdMountPath);

        void FlushUserRegistry(string sid);
    }
}
