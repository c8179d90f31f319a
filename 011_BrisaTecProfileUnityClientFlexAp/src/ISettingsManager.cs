/*
 * Declares the settings the cleanup tool reads: log file, log level, search path and delete flag,
 * plus inherited app-path and cloud storage settings.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;


namespace BrisaTec.ProfileUnity.Client.FlexAppCleanup
{
    internal interface ISettingsManager : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
    {
        string LogFile { get; }
        string LogLevel { get; }
        string Path { get; }
        bool Delete { get; }
    }
}
