/*
 * Builds command lines for a separate shortcut helper executable and runs it through the
 * command-line manager. The helper pins and unpins shortcuts and apps and changes shortcut icons.
 * Each string argument is wrapped in double quotes with embedded quotes backslash-escaped. The
 * leading switches choose pin or unpin and Start menu or taskbar.
 */
using System.Diagnostics;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    public class ShortcutExe : IShortcutExe
    {
        private readonly ICommandLineManager _commandLineManager;

        public ShortcutExe(ICommandLineManager commandLineManager)
        {
            _commandLineManager = commandLineManager;
        }

        public void PinUnpin(string target, string arguments, string shortcutName, string shortcutWorkingDir, bool pin, bool isStartMenu, ProcessWindowStyle windowStyle, string icoPath, int icoIndex)
        {
            // A trailing backslash would escape the closing quote added below, so it is doubled.
            // For example, C:\Apps\ is sent as C:\Apps\\ and parsed back as C:\Apps\ under the
            // usual Windows argument rules.
            if (target != null && target.EndsWith("\\"))
                target += "\\";
            if (arguments != null && arguments.EndsWith("\\"))
                arguments += "\\";
            if (shortcutName != null && shortcutName.EndsWith("\\"))
                shortcutName += "\\";
            if (shortcutWorkingDir != null && shortcutWorkingDir.EndsWith("\\"))
                shortcutWorkingDir += "\\";
            if (icoPath != null && icoPath.EndsWith("\\"))
                icoPath += "\\";

            // A null argument becomes an empty quoted string, because EscapeQuotes passes null
            // through and interpolation renders null as empty.
            _commandLineManager.RunAndLogOutput("BrisaTec.ProfileUnity.Client.Shortcut.exe",
                $"{(pin ? "/p" : "/u")} {(isStartMenu ? "/s" : "/t")} \"{EscapeQuotes(target)}\" \"{EscapeQuotes(arguments)}\" \"{EscapeQuotes(shortcutName)}\" \"{EscapeQuotes(shortcutWorkingDir)}\" \"{windowStyle}\" \"{EscapeQuotes(icoPath)}\" \"{icoIndex}\"");
        }

        public void PinUnpinModernApp(string aumid, bool pin, bool isStartMenu)
        {
            _commandLineManager.RunAndLogOutput("BrisaTec.ProfileUnity.Client.Shortcut.exe", "/a " + (pin ? "/p" : "/u") + " " + (isStartMenu ? "/s" : "/t") + " \"" + EscapeQuotes(aumid) + "\"");
        }

        public void UnpinAll(string lnk)
        {
            _commandLineManager.RunAndLogOutput("BrisaTec.ProfileUnity.Client.Shortcut.exe", "/ua \"" + EscapeQuotes(lnk) + "\"");
        }

        public void ChangeLnkIcon(string lnk, string icoFile, int iconIndex)
        {
            _commandLineManager.RunAndLogOutput("BrisaTec.ProfileUnity.Client.Shortcut.exe", $"/f \"{EscapeQuotes(lnk)}\" /i \"{EscapeQuotes(icoFile)}\" {iconIndex}");
        }

        private static string EscapeQuotes(string value)
        {
            // Turns each double quote into backslash-quote so it stays inside its quoted argument.
            // Null is returned unchanged.
            return value?.Replace("\"", "\\\"");
        }
    }
}
