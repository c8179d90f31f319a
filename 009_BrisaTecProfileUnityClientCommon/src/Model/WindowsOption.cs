/*
 * Gathers Windows shell settings under a Required Filter: renamed Computer and Network labels,
 * wallpaper and its style, five OptionRuleType rules, Start menu sorting, volume and keyboard-lock
 * switches, and the seven refresh switches that Options also names.
 */
using System.ComponentModel.DataAnnotations;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class WindowsOption
{
	[Required]
	public virtual Filter Filter { get; set; }

	public virtual string RenameMyComputer { get; set; }

	public virtual string RenameMyNetwork { get; set; }

	public virtual string Wallpaper { get; set; }

	public virtual WallpaperStyleType WallpaperStyle { get; set; }

	/// <summary>
	/// OptionRuleType is one of the types LegacyIntExtension renumbers, with current 0, 1 and 2
	/// becoming legacy 2, 0 and 1.
	/// </summary>
	public virtual OptionRuleType CommandPromptHere { get; set; }

	public virtual OptionRuleType TabAutoComplete { get; set; }

	public virtual OptionRuleType DesktopCleanupWizard { get; set; }

	public virtual OptionRuleType RemoveShortcutToPrefix { get; set; }

	public virtual OptionRuleType PersonalizedMenus { get; set; }

	public virtual bool SortStartMenu { get; set; }

	public virtual bool IsVolume { get; set; }

	public virtual bool IsNumLock { get; set; }

	public virtual bool IsCapsLock { get; set; }

	public virtual bool IsScrollLock { get; set; }

	public virtual bool IsUserInstalledFonts { get; set; }

	public virtual bool IsSystemInstalledFonts { get; set; }

	public virtual bool IsUserFileAssociations { get; set; }

	public virtual bool IsMappedDriveRefresh { get; set; }

	public virtual bool IsDesktopRefresh { get; set; }

	public virtual bool IsRestartSpooler { get; set; }

	public virtual bool IsPrinterRefresh { get; set; }
}
