/*
 * Declares the read-only settings the program's services consume. SettingsManager implements it
 * from the application's stored settings, and IoCStartup binds it so callers resolve it through
 * the container.
 */
using System.Security.Cryptography.X509Certificates;

namespace BrisaTec.ProfileUnity.Client.CompactVHD
{
    /// <summary>
    /// Interface required for all settings managers
    /// </summary>
    internal interface ISettingsManager
    {
        string LogLevel { get; }
        string LogName { get; }
        string ConvertTo { get; }
        string VHDFile { get; }
        string VHDDir { get; }
        string StartsWith { get; }
        string WorkDir { get; }
        bool EraseBK { get; }
        string SMTPServer { get; }
        int SMTPPort { get; }
        bool SMTPSSL { get; }
        string SMTPUser { get; }
        string SMTPPass { get; }
        string MailTo { get; }
        string MailFrom { get; }
        int MaxThreads { get; }
        string SetSMTPPass { get; }
        int MinDiskMB { get; }
        double MaxHours { get; }
        string BackupPath { get; }
        bool AcceptEULA { get; }
        int MinDaysSinceLastCompaction { get; }
        int MinSaveMB { get; }
        bool GlobalStats { get; }

        /// <summary>
        /// In SettingsManager, LogFile is a full path built from the log name and folder settings;
        /// reading it can create a folder or throw, unlike the plain values above.
        /// </summary>
        string LogFile { get; }
    }
}
