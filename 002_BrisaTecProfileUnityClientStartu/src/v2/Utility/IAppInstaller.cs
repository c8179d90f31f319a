/*
 * Install status enum and a check returning it per destination and version file.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal enum CurrentInstallStatus
    {
        /// <summary>
        /// UpToDate is 0, so default values and all three aliases equal it.
        /// </summary>
        UpToDate,
        InstallNeeded,
        UpdateNeeded,
        // The names the v2 steps use for UpToDate.
        None = UpToDate,
        Done = UpToDate,
        NothingToDo = UpToDate
    }

    internal interface IAppInstaller
    {
        CurrentInstallStatus GetCurrentInstallStatus(string destination, string versionFileName);
    }
}
