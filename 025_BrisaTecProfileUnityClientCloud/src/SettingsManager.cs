/*
 * Gives the log, S3, Azure and Google consumers their settings through one object. It reads mostly
 * straight from Settings.Default, expands environment variables in the log path, and returns fixed
 * Azure transfer values. LogFile builds a per-user, timestamped log path under either the
 * configured LogPath or a ProfileUnity folder in the temp directory.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using System;
using System.IO;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.Cloud
{
   internal class SettingsManager : ISettingsManager, IS3Settings, IGoogleSettings, IAzureSettings
   {
      private readonly IComputerInfo _computerInfo;
      private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

      public SettingsManager(IComputerInfo computerInfo, IEnvironmentVariableTranslator environmentVariableTranslator)
      {
         _computerInfo = computerInfo;
         _environmentVariableTranslator = environmentVariableTranslator;
      }

      /// <summary>
      /// Re-evaluated on every read, so a change to the setting or the environment shows up
      /// immediately.
      /// </summary>
      public string LogPath => _environmentVariableTranslator.ReplaceWithoutLogging(Properties.Settings.Default.LogPath);
      public string AzureEndpointSuffix => Properties.Settings.Default.AzureEndpointSuffix;
      public string AzureEndpointProtocol => Properties.Settings.Default.AzureEndpointProtocol;
      /// <summary>
      /// Fixed values rather than settings; they cannot be changed from the command line or the
      /// config file.
      /// </summary>
      public int AzureMaximumConcurrency => 16;
      public int AzureInitialTransferSizeMb => 1;
      public int AzureMaximumTransferSizeMb => 1;
      public string S3ServiceUrl => Properties.Settings.Default.S3ServiceUrl;
      public string S3ReadWriteTimeoutMs => Properties.Settings.Default.S3ReadWriteTimeoutMs;
      public string S3TimeoutMs => Properties.Settings.Default.S3TimeoutMs;

      public string LogLevel => Properties.Settings.Default.LogLevel;

      public string LogFile
      {
         get
         {
            // Read once so the date and time parts come from the same instant; each call after the
            // clock's second changes yields a different name.
            DateTime now = DateTime.Now;
            // Non-alphanumeric runs are stripped. Domain "MY-DOM" and user "svc.app" give
            // "cloud_MYDOM_svcapp_" followed by the yyyyMMdd_HHmmss stamp.
            string unsafeLogFilename = "cloud_" +
                                       $"{Regex.Replace(_computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", "")}_" +
                                       $"{Regex.Replace(_computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", "")}_" +
                                       $"{now.ToString("yyyyMMdd")}_" +
                                       $"{now.ToString("HHmmss")}";

            // The name always ends in the seconds digits, so ".log" is always appended here.
            if (!unsafeLogFilename.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
               unsafeLogFilename += ".log";

            // A whitespace-only LogPath is not empty, so Trim leaves "" and Path.Combine then
            // returns the bare file name, relative to the current directory.
            string folder = string.IsNullOrEmpty(LogPath)
               ? Path.Combine(_computerInfo.EnvironmentTemp, "ProfileUnity")
               : LogPath.Trim();

            string logFilepath = Path.Combine(folder, unsafeLogFilename);

            return logFilepath;
         }
      }
   }
}
