/*
 * Gathers the settings UserInit reads into one contract. It inherits the shared app path and cloud
 * credential settings and adds log, client-exe, custom-init and exclusion options.
 */
using System.Collections.Specialized;

namespace BrisaTec.ProfileUnity.Client.UserInit
{
    internal interface ISettingsManager : Framework.Common.IAppPathSettings,
    Common.Credential.AmazonS3.IS3Settings,
    Common.Credential.Google.IGoogleSettings,
    Common.Credential.Azure.IAzureSettings
    {
        // UserInit-specific
        string LogLevel { get; }
        /// <summary>
        /// Read while the IoC module loads, to configure the logger.
        /// </summary>
        string LogFileNameAndPathCalculated { get; }
        bool RunClientExeFirst { get; }
        int DelayBeforeRunningClientExeInMs { get; }
        string CustomInitFileNameAndPathCalculated { get; }
        string CustomInitArgs { get; }
        string ShimInitType { get; }
        StringCollection UsersExcludedFromProfileUnity { get; }
    }
}
