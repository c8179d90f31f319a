/*
 * Lists the kinds of user-defined script. The first five carry EnumDescription display names with
 * empty descriptions and take implicit values 0 to 4.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum UserDefinedScriptType
    {
        [EnumDescription(Name = "Batch / CMD", Description = "")]
        BatchFile,
        [EnumDescription(Name = "KiXtart", Description = "")]
        KixtartFile,
        [EnumDescription(Name = "Windows Script Host", Description= "")]
        WshFile,
        [EnumDescription(Name = "Executable", Description = "")]
        ExeFile,
        [EnumDescription(Name = "PowerShell", Description = "")]
        PowerShell,
        // Members the client code names (settled from its uses).
        Command = 5,
        /// <summary>
        /// The explicit 5 and 6 continue that sequence; these two members carry no EnumDescription.
        /// </summary>
        CommandScript = 6
    }
}
