/*
 * Lists three pin targets for an item: StartMenu 0, Taskbar 1 and QuickAccess 2. Each has an
 * EnumDescription label in Name.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ShortcutPinnedItemLocationType
    /// </summary>
    public enum ShortcutPinnedItemLocationType
    {
        [EnumDescription(Name = "Start Menu", Description = "")]
        StartMenu = 0,

        [EnumDescription(Name = "Taskbar", Description = "")]
        Taskbar = 1,

        [EnumDescription(Name = "Quick Access", Description = "")]
        QuickAccess = 2
    }
}
