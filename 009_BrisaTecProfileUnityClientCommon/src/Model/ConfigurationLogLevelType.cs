/*
 * Log levels with display names. Each value is a single bit, 1 through 16, and OnlyMessages takes
 * the next bit, 32, so no two members share a bit.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum ConfigurationLogLevelType
    {
        [EnumDescription(Name = "FATAL")]
        FATAL = 0x1,

        [EnumDescription(Name = "ERROR")]
        ERROR = 0x2,

        [EnumDescription(Name = "WARNING")]
        WARNING = 0x4,

        [EnumDescription(Name = "INFO")]
        INFO = 0x8,

        [EnumDescription(Name = "DEBUG")]
        DEBUG = 0x10,
        // Members the client code names (settled from its uses).
        OnlyMessages = 32
    }
}
