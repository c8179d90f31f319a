/*
 * Declares control of Windows services by name: install, uninstall, start, stop and status waits
 * with millisecond timeouts, startup type and delayed start, and getting or setting the account
 * the service runs under.
 */
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess
{
    public interface IServiceManager
    {
        /// <summary>
        /// stopFirst is true when omitted.
        /// </summary>
        void Uninstall(string serviceName, int timeoutInMs, bool stopFirst = true);
        /// <summary>
        /// username and password are null when omitted, and the start kind comes from
        /// ServiceBootFlag.
        /// </summary>
        void Install(string serviceName, string displayName, string description, ServiceBootFlag serviceBootFlag,
            string fileName, string username = null, string password = null);
        bool IsInstalled(string serviceName);
        void Start(string serviceName, int timeoutInMs);
        void Stop(string serviceName, int timeoutInMs);
        ServiceControllerStatus GetStatus(string serviceName);
        /// <summary>
        /// Returns a bool, unlike AssertStatus, which returns nothing.
        /// </summary>
        bool WaitForStatus(string serviceName, ServiceControllerStatus status, int timeout);
        void AssertStatus(string serviceName, ServiceControllerStatus status);
        string RunningAs(string serviceName);
        void SetStartupType(string serviceName, ServiceStartMode serviceStartMode);
        void SetDelayedStartup(string serviceName, bool set);
        ServiceStartMode GetStartupType(string serviceName);
        void SetUsernameAndPassword(string serviceName, string username, string password);
        void GetUsernameAndPassword(string serviceName, out string username, out string password);
        string GetUserName(string serviceName);
    }
}
