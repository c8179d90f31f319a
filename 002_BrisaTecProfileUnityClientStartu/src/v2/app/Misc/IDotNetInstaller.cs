/*
 * Install-only contract with no Uninstall counterpart, parameterless and void.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface IDotNetInstaller
    {
        void Install();
    }
}
