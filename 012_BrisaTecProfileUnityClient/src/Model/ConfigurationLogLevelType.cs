/*
 * Log levels ordered from FATAL down to DEBUG. Each level is a distinct power of two, from 0x1 up
 * to 0x10, and carries a display name.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum ConfigurationLogLevelType
    {
        [EnumDescription(Name = "FATAL", Description = "")]
        FATAL = 0x1,

        [EnumDescription(Name = "ERROR", Description = "")]
        ERROR = 0x2,

        [EnumDescription(Name = "WARNING", Description = "")]
        WARNING = 0x4,

        [EnumDescription(Name = "INFO", Description = "")]
        INFO = 0x8,

        [EnumDescription(Name = "DEBUG", Description = "")]
        DEBUG = 0x10,
    }
}
