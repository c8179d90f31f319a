/*
 * Selects the compression method, each with a display name. LZMA is described as giving smaller
 * archives and LZO as faster.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum CompressionType
    {
        [EnumDescription(Name = "LZMA", Description = "Smaller Archives")]
        Lzma = 0,

        [EnumDescription(Name = "LZO", Description = "Faster Performance")]
        Lzo = 1,

        [EnumDescription(Name = "No Compression", Description = "")]
        None = 2,
    }
}
