using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    /// <summary>
    /// Settings for one Windows service, shared by the install, start, stop, uninstall and
    /// credential steps.
    /// </summary>
    internal class ServiceData
    {
        /// <summary>
        /// defaults to ServiceBootFlag.AutoStart; if you don't want it to start automatically, use ServiceBootFlag.Disabled
        /// </summary>
        public BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess.ServiceBootFlag BootFlag = BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess.ServiceBootFlag.AutoStart;

        /// <summary>
        /// Service Description
        /// </summary>
        public string Description;

        /// <summary>
        /// Service Display Name
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// The 'exe' file
        /// </summary>
        public string Exe;

        /// <summary>
        /// if 'true' then log warnings+errors as 'error', if 'false', then log warnings+errors as 'warning'
        /// </summary>
        public bool LogAsError = true;

        /// <summary>
        /// Service Name
        /// </summary>
        public string Name;

        /// <summary>
        /// number of times to retry actions if they fail
        /// </summary>
        public int Retries = 10;

        /// <summary>
        /// milliseconds to wait between retries if they fail
        /// </summary>
        public int RetryWait = 5000;

        /// <summary>
        /// password for the service account
        /// </summary>
        public string Password;

        /// <summary>
        /// timeout to wait for when goeing to a new service status
        /// </summary>
        public int? Timeout;

        /// <summary>
        /// Account under which the service will run
        /// </summary>
        public string Username;
    }
}
