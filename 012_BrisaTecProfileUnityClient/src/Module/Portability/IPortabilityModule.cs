/*
 * Declares portability logon, post-logon and logoff driven by a Configuration, plus the read-only
 * settings that tune them: copy buffer and block sizes, compression and format choices, force and
 * hashing switches, parallelism flags, file unlocking, error handling, event log posting and
 * process priority boosts. Logon and PostLogon return a bool and take refresh flags for mapped
 * drives and the desktop, while only Logon also receives the ini.
 */
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    internal interface IPortabilityModule
    {
        bool Logon(Configuration configuration, bool performMappedDriveRefresh, bool performDesktopRefresh, string ini);
        bool PostLogon(Configuration configuration, bool performMappedDriveRefresh, bool performDesktopRefresh);
        void Logoff(Configuration configuration);
    }

    public interface IPortabilitySettings
    {
        /// <summary>
        /// Buffer and block sizes are plain ints, so no lower or upper bound is enforced by this
        /// interface.
        /// </summary>
        int PortabilityCopyBufferSize { get; }
        int PortabilityBlockSize { get; }
        Model.PortabilityCompression PortabilityCompression { get; }
        Framework.Compression.Lou.CompressionLevel PortabilityCompressionLevel { get; }
        Model.PortabilityFormat PortabilityFormat { get; }
        Framework.Ms.Win32.Registry.Lbr.Format PortabilityRegFormat { get; }
        bool PortabilityForceRestore { get; }
        bool PortabilityForceBackup { get; }
        bool PortabilityDisableHashing { get; }
        bool PortabilityLogonParallelRules { get; }
        bool PortabilityLogoffParallelRules { get; }
        bool PortabilityParallelRegAndFile { get; }
        bool PortabilityHashFilesForDebugging { get; }
        /// <summary>
        /// StringCollection is mutable, so a holder of this value can change its contents despite
        /// the get-only property.
        /// </summary>
        System.Collections.Specialized.StringCollection PortabilityUnlockFiles { get; }
        bool PortabilityUnlockFilesEnabled { get; }
        bool PortabilitySaveDespiteErrors { get; }
        bool PortabilitySupportLegacyFormat { get; }
        bool PortabilityDeelevate { get; }
        bool SyncModule { get; }
        bool PortabilityPerArchiveErrorHandling { get; }
        bool PortabilityPostToEventLogOnFailure { get; }
        bool PortabilityPostToEventLogOnSuccess { get; }
        bool PortabilitySkipFileArchiveCreationIfEmpty { get; }
        bool SuppressErrors { get; }
        /// <summary>
        /// Both boosts use System.Diagnostics.ProcessPriorityClass values, set separately for
        /// initial logon and for the _7z case.
        /// </summary>
        System.Diagnostics.ProcessPriorityClass BoostProcessPriority_InitialLogon { get; }
        System.Diagnostics.ProcessPriorityClass BoostProcessPriority_7z { get; }
    }
}
