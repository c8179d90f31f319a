using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;

namespace BrisaTec.ProfileUnity.Client.Cloud
{
   /// <summary>
   /// The tool's settings: the log's level and file, and the cloud settings its credential file
   /// managers read.
   /// </summary>
   internal interface ISettingsManager : IS3Settings, IGoogleSettings, IAzureSettings
   {
      string LogLevel { get; }
      string LogFile { get; }
   }
}
