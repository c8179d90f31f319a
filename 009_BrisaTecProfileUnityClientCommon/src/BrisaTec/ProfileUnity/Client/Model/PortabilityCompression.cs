using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PortabilityCompression
    {
        /// <summary>
        /// Zero is Unassigned, so a default value never selects a compression.
        /// </summary>
        Unassigned = 0,
        SmallerArchives = 1,
        FasterArchives = 2, 
        NoCompression = 3,
        // Members the client code names (settled from its uses).
        EncryptAes = 4,
        Extreme = 5,
        Lzo = 6,
        Premium = 7,
        Standard = 8
    }
}
