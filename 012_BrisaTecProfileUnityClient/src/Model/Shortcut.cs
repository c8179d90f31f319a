/*
 * Shortcut to act on under a Filter: its kind, location or pinned location, target, arguments,
 * working folder, icon with index and window style.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class Shortcut
    {
        public virtual Filter Filter { get; set; }

        public virtual ShortcutType Type { get; set; }

        public virtual ActionType Action { get; set; }

        public virtual bool Overwrite { get; set; }

        public virtual string Name { get; set; }

        public virtual ShortcutLocationType Location { get; set; }

        public virtual ShortcutPinnedItemLocationType PinnedLocation { get; set; }

        /// <summary>
        /// Not virtual, unlike the other properties, so a subclass cannot override it.
        /// </summary>
        public bool ProcessActionPostLogin { get; set; }

        public virtual string Target { get; set; }

        public virtual string Arguments { get; set; }

        public virtual string StartIn { get; set; }

        public virtual string Icon { get; set; }

        public virtual int IconIndex { get; set; }

        public virtual ShortcutWindowStyleType WindowStyle { get; set; }
    }
}
