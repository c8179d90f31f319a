/*
 * Contract to create a child VHD, read a VHD's largest partition, sector count and byte capacity
 * through out parameters, and call AutoExpandExtendIfSmall with an expected byte capacity.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IVhdExeCommandV3
    {
        void CreateChild(string parentVhdFileNameAndPath, string childVhdFileNameAndPath);
        void GetVhdInformation(string vhdPath, out int largestPartition, out long largestSectorCount, out long capacityInBytes);
        void AutoExpandExtendIfSmall(string vhdPath, long expectedCapacityInBytes);
    }
}
