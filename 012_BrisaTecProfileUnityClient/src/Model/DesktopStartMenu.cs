/*
 * Pairs a Filter with a start menu state, style and Windows key behaviour, each an enum.
 */
namespace BrisaTec.ProfileUnity.Client.Model
{
    public class DesktopStartMenu
    {
        public virtual Filter Filter { get; set; }

        public virtual DesktopStartMenuState State { get; set; }

        public virtual DesktopStartMenuStyleType Style { get; set; }

        public virtual DesktopStartMenuWinKeyBehaviorType WinKeyBehavior { get; set; }
    }
}
