/*
 * Lists three window states for a shortcut: Normal 0, Maximized 1 and Minimized 2. Each has a
 * matching EnumDescription Name.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ShortcutWindowStyleType
    /// </summary>
    public enum ShortcutWindowStyleType
    {
        [EnumDescription(Name = "Normal", Description = "")]
        Normal = 0,

        [EnumDescription(Name = "Maximized", Description = "")]
        Maximized = 1,

        [EnumDescription(Name = "Minimized", Description = "")]
        Minimized = 2
    }
}
