/*
 * Shortcut operations: pin or unpin a target, or a modern app by its id, where isStartMenu selects
 * the location; unpin all pins of a .lnk; and change a .lnk's icon.
 */
using System.Diagnostics;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Tools
{
    public interface IShortcutExe
    {
        void PinUnpin(string target, string arguments, string shortcutName, string shortcutWorkingDir, bool pin, bool isStartMenu, ProcessWindowStyle windowStyle, string icoPath, int icoIndex);

        void PinUnpinModernApp(string aumid, bool pin, bool isStartMenu);

        void UnpinAll(string lnk);

        void ChangeLnkIcon(string lnk, string icoFile, int iconIndex);
    }
}
