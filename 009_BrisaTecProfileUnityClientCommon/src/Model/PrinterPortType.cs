/*
 * Lists printer port choices: None plus LPT1 to LPT9. Each LPT member's value equals its port
 * number.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Represents the ports on the operating system for printers
    /// </summary>
    public enum PrinterPortType
    {
        /// <summary>
        /// None is 0, the default, so a field left unset selects no port.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "None", Description = "")]
        None = 0,

        /// <summary>
        /// Because value and port number match, "LPT" + (int)value rebuilds the label: 3 gives
        /// LPT3. This holds only for 1 to 9.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT1", Description = "")]
        Lpt1 = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT2", Description = "")]
        Lpt2 = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT3", Description = "")]
        Lpt3 = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT4", Description = "")]
        Lpt4 = 4,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT5", Description = "")]
        Lpt5 = 5,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT6", Description = "")]
        Lpt6 = 6,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT7", Description = "")]
        Lpt7 = 7,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT8", Description = "")]
        Lpt8 = 8,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "LPT9", Description = "")]
        Lpt9 = 9
    }
}
