/*
 * Picks hard or soft redirection, labelled with display names; HardRedirect is 0 and so the
 * default.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum RedirectionType
    {
        [EnumDescription(Name = "Hard Redirect", Description = "")]
        HardRedirect = 0,
        [EnumDescription(Name = "Soft Redirect", Description = "")]
        SoftRedirect = 1
    }
}
