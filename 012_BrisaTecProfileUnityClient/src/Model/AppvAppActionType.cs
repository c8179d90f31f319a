/*
 * Lists the four publish and remove actions for App-V apps, numbered 0 to 3. Each value carries a
 * display name through EnumDescription.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum AppvAppActionType
    {
        [EnumDescription(Name = "Publish from Network", Description = "")]
        Network = 0,

        [EnumDescription(Name = "Publish from Local Cache", Description = "")]
        LocalCache = 1,

        [EnumDescription(Name = "Remove from Machine", Description = "")]
        RemoveApp = 2,

        [EnumDescription(Name = "Remove All", Description = "")]
        RemoveAllApps = 3

    }
}
