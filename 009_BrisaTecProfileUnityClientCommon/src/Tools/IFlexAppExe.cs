/*
 * Contract for producing install and uninstall commands for one package or a package file. Each
 * method hands back an executable and an argument string through out parameters, so the caller
 * decides how to launch them.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    public interface IFlexAppExe
    {
        void InstallPackage(string pathToPackage, bool jitCut, out string exe, out string args);

        void UninstallPackage(string pathToPackage, out string exe, out string args);

        void InstallPackages(string pathToPackageFile, bool jitCut, bool clean, bool elevated, out string exe, out string args);

        void UninstallPackages(string pathToPackageFile, bool clean, bool elevated, out string exe, out string args);

        /// <summary>
        /// Unlike the other methods, this one takes a session id and has no elevated or jitCut
        /// flag.
        /// </summary>
        void DaveJitCutInstall(string pathToPackageFile, int sessionId, bool clean, out string exe, out string args);
    }
}
