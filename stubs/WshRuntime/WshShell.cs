// Stand-in for the Windows Script Host shell (WScript.Shell): CreateShortcut hands back a shortcut
// that reads and writes the .lnk file itself, as there is no COM under Mono.
namespace IWshRuntimeLibrary
{
    public class WshShell : IWshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }
}
