/*
 * Lists the wallpaper styles Tiled, Centered and Stretched, with implicit values 0 to 2, each with
 * an EnumDescription name and an empty description.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum WallpaperStyleType
    {
        [EnumDescription(Name = "Tiled", Description = "")]
        Tiled,
        [EnumDescription(Name = "Centered", Description = "")]
        Centered,
        [EnumDescription(Name = "Stretched", Description = "")]
        Stretched,
    }
}
