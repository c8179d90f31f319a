/*
 * Holds one Start menu setting under a Required Filter: its state, its style and the Windows-key
 * behavior, each as a framework enum.
 */
using System.ComponentModel.DataAnnotations;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class DesktopStartMenu
{
	[Required]
	public virtual Filter Filter { get; set; }

	public virtual DesktopStartMenuState State { get; set; }

	public virtual DesktopStartMenuStyleType Style { get; set; }

	public virtual DesktopStartMenuWinKeyBehaviorType WinKeyBehavior { get; set; }
}
