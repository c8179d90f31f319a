/*
 * Declares logon and logoff, each taking flags for retaining user-installed and system-installed
 * fonts.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Fonts
{
    internal interface IFontsModule
    {
        void Logon(bool retainUserInstalledFonts, bool retainSystemInstalledFonts);
        void Logoff(bool retainUserInstalledFonts, bool retainSystemInstalledFonts);
    }
}
