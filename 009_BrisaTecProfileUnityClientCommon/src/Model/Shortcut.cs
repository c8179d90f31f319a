/*
 * Defines one shortcut under a Filter: its type, action and overwrite switch, name, location or
 * pinned location, the target with its arguments and working folder, the icon file and index, and
 * the window style.
 */
using System.ComponentModel.DataAnnotations;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class Shortcut
{
	public virtual Filter Filter { get; set; }

	public virtual ShortcutType Type { get; set; }

	public virtual ActionType Action { get; set; }

	public virtual bool Overwrite { get; set; }

	public virtual string Name { get; set; }

	public virtual ShortcutLocationType Location { get; set; }

	public virtual ShortcutPinnedItemLocationType PinnedLocation { get; set; }

	public bool ProcessActionPostLogin { get; set; }

	/// <summary>
	/// Target is the only Required property; Filter carries no attribute.
	/// </summary>
	[Required]
	public virtual string Target { get; set; }

	public virtual string Arguments { get; set; }

	public virtual string StartIn { get; set; }

	public virtual string Icon { get; set; }

	public virtual int IconIndex { get; set; }

	public virtual ShortcutWindowStyleType WindowStyle { get; set; }
}
