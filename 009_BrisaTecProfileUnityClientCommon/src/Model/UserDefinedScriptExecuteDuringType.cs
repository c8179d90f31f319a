/*
 * Names the four points around logon and logoff at which a user-defined script runs. Each carries
 * an EnumDescription name and short description, and the implicit values run from 0 to 3.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum UserDefinedScriptExecuteDuringType
    {
        [EnumDescription(Name = "Before ProfileUnity at Logon", Description = "Pre-Logon")]
        PreLogon,
        [EnumDescription(Name = "After ProfileUnity at Logon", Description = "Post-Logon")]
        PostLogon,
        [EnumDescription(Name = "Before ProfileUnity at Logoff", Description = "Pre-Logoff")]
        PreLogoff,
        [EnumDescription(Name = "After ProfileUnity at Logoff", Description = "Post-Logoff")]
        PostLogoff
    }
}
