/*
 * Settings contract for this tool: the app-path and S3, Google and Azure credential settings, plus
 * the log file, log level and target registry path.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.TokenCache
{
	internal interface ISettingsManager : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
	{
		string LogFile { get; }
		string LogLevel { get; }
		string RegPath { get; }
	}
}
