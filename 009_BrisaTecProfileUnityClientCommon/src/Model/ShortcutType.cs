/*
 * Distinguishes three shortcut kinds, ShellShortcut 0, WebLink 1 and PinnedItem 2, each with a
 * readable EnumDescription Name.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ShortcutType
    /// </summary>
    public enum ShortcutType
    {
        [EnumDescription(Name = "Shell Shortcut", Description = "")]
        ShellShortcut = 0,

        [EnumDescription(Name = "Web Link", Description = "")]
        WebLink = 1,

        [EnumDescription(Name = "Pinned item", Description = "")]
        PinnedItem = 2
    }
}
