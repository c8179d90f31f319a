/*
 * Exposes the service's settings to the rest of the program, mostly by reading Settings.Default on
 * each access, so a reload by the config watchers shows on the next read. Log name and path have
 * environment variables expanded and are trimmed. The cloud storage values other than the two S3
 * timeouts are fixed constants. LogFile builds the full log path from these, falling back to a
 * generated, time-stamped name under the temp folder.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.Service
{
  internal interface ISettingsManager : IAppPathSettings, IS3Settings, IGoogleSettings, IAzureSettings
  {
    string LogFile { get; }

    string LogLevel { get; }

    int DelayClientExeMs { get; }

    int IniWaitInMs { get; }

    int IniMaxWaits { get; }
  }

  internal class SettingsManager : ISettingsManager
  {
    private readonly IComputerInfo _computerInfo;

    private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

    public SettingsManager(IComputerInfo computerInfo, IEnvironmentVariableTranslator environmentVariableTranslator)
    {
      this._computerInfo = computerInfo;
      this._environmentVariableTranslator = environmentVariableTranslator;
    }

    public string LogName
    {
      get
      {
        var logName = this._environmentVariableTranslator.ReplaceWithoutLogging(Properties.Settings.Default.LogName);
        // A null result becomes empty, so callers can test it with IsNullOrEmpty and trim it
        // without a null check.
        return (logName ?? "").Trim();
      }
    }

    public string LogPath
    {
      get
      {
        var logPath = this._environmentVariableTranslator.ReplaceWithoutLogging(Properties.Settings.Default.LogPath);
        return (logPath ?? "").Trim();
      }
    }

    public string ProfileUnityRelativePath
    {
      get
      {
        // An empty setting falls back to the same default path the settings declare.
        return string.IsNullOrEmpty(Properties.Settings.Default.ProfileUnityRelativePath) == false
          ? Properties.Settings.Default.ProfileUnityRelativePath
          : "Program Files\\ProfileUnity";
      }
    }

    public string AzureEndpointSuffix
    {
      get
      {
        return null;
      }
    }

    public string AzureEndpointProtocol
    {
      get
      {
        return null;
      }
    }

    public int AzureMaximumConcurrency
    {
      get
      {
        return 16;
      }
    }

    public int AzureInitialTransferSizeMb
    {
      get
      {
        return 1;
      }
    }

    public int AzureMaximumTransferSizeMb
    {
      get
      {
        return 1;
      }
    }

    public string S3ServiceUrl
    {
      get
      {
        return null;
      }
    }

    public string S3ReadWriteTimeoutMs
    {
      get
      {
        return Properties.Settings.Default.S3ReadWriteTimeoutMs;
      }
    }

    public string S3TimeoutMs
    {
      get
      {
        return Properties.Settings.Default.S3TimeoutMs;
      }
    }

    public string LogFile
    {
      get
      {
        var now = DateTime.Now;
        // With no log name, runs of non-alphanumeric characters are stripped from domain and user.
        // For example, domain "MY-DOM" and user "svc.acct" give
        // clientservice_MYDOM_svcacct_<yyyyMMdd>_<HHmmss>.log, and because the time comes from
        // this call, each read yields a new name.
        var logName = string.IsNullOrEmpty(this.LogName)
          ? string.Format(
            "clientservice_{0}_{1}_{2}_{3}.log",
            Regex.Replace(this._computerInfo.EnvironmentUserDomainName, "[^A-Za-z0-9]+", ""),
            Regex.Replace(this._computerInfo.EnvironmentUserName, "[^A-Za-z0-9]+", ""),
            now.ToString("yyyyMMdd"),
            now.ToString("HHmmss"))
          : (this.LogName);
        // The suffix test is case-sensitive: a LogName of "client" becomes client.log, but
        // "client.LOG" becomes client.LOG.log.
        if (logName.EndsWith(".log") == false)
        {
          logName += ".log";
        }

        // An empty LogPath puts the file in a fixed subfolder of the temp directory that the
        // computer info reports.
        return Path.Combine(string.IsNullOrEmpty(this.LogPath) ? Path.Combine(this._computerInfo.EnvironmentTemp, "ProfileUnity") : this.LogPath.Trim(), logName);
      }
    }

    public string LogLevel
    {
      get
      {
        return Properties.Settings.Default.LogLevel;
      }
    }

    public int DelayClientExeMs
    {
      get
      {
        return Properties.Settings.Default.DelayClientExeMs;
      }
    }

    public int IniWaitInMs
    {
      get
      {
        return Properties.Settings.Default.IniWaitInMs;
      }
    }

    public int IniMaxWaits
    {
      get
      {
        return Properties.Settings.Default.IniMaxWaits;
      }
    }
  }
}
