/*
 * Contract with one member that creates a child VHD from a parent VHD path.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface ILwChildVhdExeCommand
    {
        void CreateChild(string parentVhdFileNameAndPath, string childVhdFileNameAndPath);
    }
}
