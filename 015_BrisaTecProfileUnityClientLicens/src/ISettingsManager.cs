/*
 * Read-only settings contract that adds a log file, a log level and four license message strings
 * to IAppPathSettings.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    public interface ISettingsManager : IAppPathSettings
    {
        string LogFile { get; }
        string LogLevel { get; }
        string LicenseUpdateFailedLicenseDoesNotExist { get; }
        string LicenseRequestTimedOut { get; }
        string LicenseLoginFailedNoLicensesAvailable { get; }
        string LicenseUpdateFailedNoLicenseAvailable { get; }
    }
}
