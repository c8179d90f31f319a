/*
 * Windows shell settings under a Filter: rename strings, wallpaper and its style, five
 * OptionRuleType choices, and boolean switches for start menu sorting, volume, lock keys and
 * refresh tasks.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class WindowsOption
    {
        public virtual Filter Filter { get; set; }

        public virtual string RenameMyComputer { get; set; }

        public virtual string RenameMyNetwork { get; set; }

        public virtual string Wallpaper { get; set; }

        public virtual WallpaperStyleType WallpaperStyle { get; set; }

        public virtual OptionRuleType CommandPromptHere { get; set; }

        public virtual OptionRuleType TabAutoComplete { get; set; }

        public virtual OptionRuleType DesktopCleanupWizard { get; set; }

        public virtual OptionRuleType RemoveShortcutToPrefix { get; set; }

        /// <summary>
        /// Same property name as OfficeOption.PersonalizedMenus but a separate value.
        /// </summary>
        public virtual OptionRuleType PersonalizedMenus { get; set; }

        public virtual bool SortStartMenu { get; set; }

        public virtual bool IsVolume { get; set; }

        public virtual bool IsNumLock { get; set; }

        public virtual bool IsCapsLock { get; set; }

        public virtual bool IsScrollLock { get; set; }

        /// <summary>
        /// These seven Is-prefixed switches match the seven booleans of Options by name; nothing
        /// here copies one to the other.
        /// </summary>
        public virtual bool IsUserInstalledFonts { get; set; }

        public virtual bool IsSystemInstalledFonts { get; set; }

        public virtual bool IsUserFileAssociations { get; set; }

        public virtual bool IsMappedDriveRefresh { get; set; }

        public virtual bool IsDesktopRefresh { get; set; }

        public virtual bool IsRestartSpooler { get; set; }

        public virtual bool IsPrinterRefresh { get; set; }
    }
}
