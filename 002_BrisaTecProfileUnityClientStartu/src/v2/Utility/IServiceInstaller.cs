/*
 * Manages a service described by ServiceData: install from a path at an InstallFlag level,
 * uninstall with stopFirst defaulting to true, query installed and stopped state, start, stop,
 * restart, and set logon credentials from domain, username and password.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal interface IServiceInstaller
    {
        void Install(ServiceData serviceData, string path, InstallFlag installFlag);
        void Uninstall(ServiceData serviceData, string path, bool stopFirst = true);
        bool IsInstalled(ServiceData serviceData);
        bool IsStopped(ServiceData serviceData);
        void Start(ServiceData serviceData);
        void Stop(ServiceData serviceData);
        void Restart(ServiceData serviceData);

        void UpdateServiceCreds(ServiceData serviceData, string domain, string username, string password);
        bool GiveUserLogOnAsAServiceRights(string domain, string username);
        string CombineDomainAndUsername(string domain, string username);
    }
}
