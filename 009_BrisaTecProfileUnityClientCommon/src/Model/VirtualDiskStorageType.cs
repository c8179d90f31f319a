using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Microsoft VHD is the only storage format this enum offers.
    /// </summary>
    public enum VirtualDiskStorageType
    {
        [EnumDescription(Name="Microsoft VHD Image", Description = "")]
        MsVhdImage,
        // Members the client code names (settled from its uses).
        Local = 1
    }
}
