/*
 * Supplies every setting by reading Properties.Settings.Default on each access; nothing is cached.
 * LogName and LogPath expand variables through the injected translator and trim, while WorkDir
 * uses Environment.ExpandEnvironmentVariables. LogFile and LogLevel do more than pass a value
 * through: they validate or create things, and they set Program.LoggingFailure before throwing, so
 * a caller can tell that logging itself could not start.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    internal class SettingsManager : ISettingsManager
    {
        private readonly IComputerInfo _computerInfo;
        private readonly IEnvironmentVariableTranslator _environmentVariableTranslator;

        public SettingsManager(IComputerInfo computerInfo, IEnvironmentVariableTranslator environmentVariableTranslator)
        {
            this._computerInfo = computerInfo;
            this._environmentVariableTranslator = environmentVariableTranslator;
        }

        /// <summary>
        /// A null result from the translator becomes an empty string, so Trim cannot throw and an
        /// unset name falls back to the generated name in LogFile.
        /// </summary>
        public string LogName => (this._environmentVariableTranslator.ReplaceWithoutLogging(Properties.Settings.Default.LogName) ?? "").Trim();

        /// <summary>
        /// This property is not part of ISettingsManager; LogFile reads it to choose the log
        /// folder.
        /// </summary>
        public string LogPath => (this._environmentVariableTranslator.ReplaceWithoutLogging(Properties.Settings.Default.LogPath) ?? "").Trim();

        public string LogFile
        {
            get
            {
                // DateTime.Now is read on every access, so two reads in different seconds produce
                // different file names.
                var dd = DateTime.Now;
                // Non-alphanumeric characters are stripped from the domain and user names. For
                // example, domain "WORK-GROUP" and user "admin_1" give
                // "CompactVHD_WORKGROUP_admin1_" followed by the yyyyMMdd date, "_", and the
                // HHmmss time.
                var logname = String.IsNullOrEmpty(this.LogName)
                    ? String.Format("CompactVHD_{0}_{1}_{2}_{3}.log", Regex.Replace(this._computerInfo.EnvironmentUserDomainName, @"[^A-Za-z0-9]+", ""),
                        Regex.Replace( this._computerInfo.EnvironmentUserName,  @"[^A-Za-z0-9]+", ""), dd.ToString("yyyyMMdd"), dd.ToString("HHmmss")) 
                    : this.LogName;
                                
                // The check is case-sensitive, so a configured name "app.LOG" becomes
                // "app.LOG.log".
                if (!logname.EndsWith(".log"))
                {
                    logname += ".log";
                }

                // When LogPath is empty, the log goes into WorkDir.
                var path = String.IsNullOrEmpty(this.LogPath) ? this.WorkDir : this.LogPath.Trim();
                try
                {
                    // CreateDirectory does nothing if the folder already exists. It throws for an
                    // empty or malformed path, or when access is denied.
                    System.IO.Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                    // Every failure is reported as an invalid /LogPath, even when the path came
                    // from WorkDir.
                    Program.LoggingFailure = true;
                    throw new Exception("Invalid /LogPath specified");
                }

                return System.IO.Path.Combine(path, logname);
            }
        }

        public string LogLevel
        {
            get
            {
                var validLevels = new[] { "Fatal", "Error", "Warning", "Info", "Debug" };
                // The match ignores case, but the raw setting is returned unchanged, so "debug" is
                // accepted and returned as "debug".
                if (!validLevels.Contains(Properties.Settings.Default.LogLevel, StringComparer.OrdinalIgnoreCase))
                {
                    Program.LoggingFailure = true;
                    throw new Exception("Invalid log level, must be one of: " + String.Join(", ", validLevels));
                }

                return Properties.Settings.Default.LogLevel;
            }
        }

        /// <summary>
        /// These and the properties below pass the stored setting through unchanged.
        /// </summary>
        public string ConvertTo => Properties.Settings.Default.ConvertTo;

        public string VHDFile => Properties.Settings.Default.VHDFile;

        public string VHDDir => Properties.Settings.Default.VHDDir;

        public string StartsWith => Properties.Settings.Default.StartsWith;

        /// <summary>
        /// An empty WorkDir setting stays empty here, which makes LogFile's CreateDirectory call
        /// fail when no LogPath is set.
        /// </summary>
        public string WorkDir => System.Environment.ExpandEnvironmentVariables(Properties.Settings.Default.WorkDir);

        public bool EraseBK => Properties.Settings.Default.EraseBK;

        public string SMTPServer => Properties.Settings.Default.SMTPServer;

        public int SMTPPort => Properties.Settings.Default.SMTPPort;

        public bool SMTPSSL => Properties.Settings.Default.SMTPSSL;

        public string SMTPUser => Properties.Settings.Default.SMTPUser;

        public string SMTPPass => Properties.Settings.Default.SMTPPass;

        public string MailTo => Properties.Settings.Default.MailTo;

        public string MailFrom => Properties.Settings.Default.MailFrom;

        public int MaxThreads => Properties.Settings.Default.MaxThreads;

        public string SetSMTPPass => Properties.Settings.Default.SetSMTPPass;

        public int MinDiskMB => Properties.Settings.Default.MinDiskMB;

        public double MaxHours => Properties.Settings.Default.MaxHours;

        public string BackupPath => Properties.Settings.Default.BackupPath;

        public bool AcceptEULA => Properties.Settings.Default.AcceptEULA;

        public int MinDaysSinceLastCompaction => Properties.Settings.Default.MinDaysSinceLastCompaction;

        public int MinSaveMB => Properties.Settings.Default.MinSaveMB;

        public bool GlobalStats => Properties.Settings.Default.GlobalStats;
    }
}
