/*
 * Compression choices, of which only the first three carry display names. Implicit values give
 * Lzma 0, Lzo 1 and None 2, and the explicit members continue from 3 to 9 with no gap or
 * duplicate.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum CompressionType
    {
        [EnumDescription(Name = "LZMA", Description = "Smaller Archives")]
        Lzma,

        [EnumDescription(Name = "LZO", Description = "Faster Performance")]
        Lzo,
        
        [EnumDescription(Name = "No Compression")]
        None,
        // Members the client code names (settled from its uses).
        EncryptAes = 3,
        Extreme = 4,
        LzoLzop = 5,
        Premium = 6,
        SevenZip = 7,
        Standard = 8,
        Zip = 9
    }
}
