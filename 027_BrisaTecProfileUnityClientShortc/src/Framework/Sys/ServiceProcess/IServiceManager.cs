/*
 * Declares control of Windows services by name: installing and uninstalling, starting and stopping
 * with millisecond timeouts, reading or asserting status, and setting startup mode, delayed start
 * and the logon account.
 */
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.ServiceProcess
{
    /// <summary>
    /// Values 0 to 4 follow the numbering of System.ServiceProcess.ServiceStartMode (Boot through
    /// Disabled), so a cast between the two keeps the meaning.
    /// </summary>
    public enum ServiceBootFlag
    {
        Start   = 0x00000000,
        SystemStart = 0x00000001,
        AutoStart   = 0x00000002,
        DemandStart = 0x00000003,
        Disabled    = 0x00000004
    };

    public interface IServiceManager
    {
        /// <summary>
        /// stopFirst defaults to true when the caller omits it.
        /// </summary>
        void Uninstall(string serviceName, int timeoutInMs, bool stopFirst = true);
        void Install(string serviceName, string displayName, string description,
            ServiceBootFlag serviceBootFlag, string fileName, string username = null, string password = null);
        bool IsInstalled(string serviceName);
        void Start(string serviceName, int timeoutInMs);
        void Stop(string serviceName, int timeoutInMs);
        ServiceControllerStatus GetStatus(string serviceName);
        void AssertStatus(string serviceName, ServiceControllerStatus status);
        string RunningAs(string serviceName);
        void SetStartupType(string serviceName, ServiceStartMode serviceStartMode);
        void SetDelayedStartup(string serviceName, bool set);
        ServiceStartMode GetStartupType(string serviceName);
        void SetUsernameAndPassword(string serviceName, string username, string password);
        /// <summary>
        /// Both results come back through out parameters rather than a return value.
        /// </summary>
        void GetUsernameAndPassword(string serviceName, out string username, out string password);
    }
}
