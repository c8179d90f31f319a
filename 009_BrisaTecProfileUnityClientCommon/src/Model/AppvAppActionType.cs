/*
 * Four publish and remove actions with display names; implicit values run from Network at 0 to
 * RemoveAllApps at 3.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum AppvAppActionType
    {
        [EnumDescription(Name = "Publish from Network")]
        Network,

        [EnumDescription(Name = "Publish from Local Cache")]
        LocalCache,

        [EnumDescription(Name = "Remove from Machine")]
        RemoveApp,

        [EnumDescription(Name = "Remove All")]
        RemoveAllApps
    }
}
