/*
 * Reads folder-redirection records from the scriptstart_redirection section into
 * Configuration.FolderRedirections. Parse tries four field layouts as an else chain (685, 57, 55,
 * then 52), so only the first layout whose header is found is parsed. Each nested reader maps one
 * record's field array to a FolderRedirection by walking a running index in header order, and the
 * count passed to the base equals the number of names in that header. The 55 and 52 layouts share
 * the same twelve-column header. They are told apart by a separate portability header line
 * elsewhere in the file, and they also differ in how the bandwidth unit is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal class FolderRedirectionReader : ModuleReaderBase
    {
        public FolderRedirectionReader(string[] configFileLines, Configuration configuration)
            : base(configFileLines, configuration)
        {
        }

        /// <summary>
        /// Unlike the drive and variable readers, this uses nested else branches. Later readers are
        /// constructed only when earlier checks fail, and a section that would satisfy more than
        /// one layout goes to the first one in the chain.
        /// </summary>
        public List<FolderRedirection> Parse()
        {
            List<FolderRedirection> folderRedirections = null;

            FolderRedirectionReader685 folderRedirectionReader685 = new FolderRedirectionReader685(ConfigFileLines, Configuration);
            if (folderRedirectionReader685.IsCorrectVersion())
            {
                folderRedirections = folderRedirectionReader685.Parse();
            }
            else
            {
                FolderRedirectionReader57 folderRedirectionReader57 = new FolderRedirectionReader57(ConfigFileLines, Configuration);
                if (folderRedirectionReader57.IsCorrectVersion())
                {
                    folderRedirections = folderRedirectionReader57.Parse();
                }
                else
                {
                    FolderRedirectionReader55 folderRedirectionReader55 = new FolderRedirectionReader55(ConfigFileLines, Configuration);
                    if (folderRedirectionReader55.IsCorrectVersion())
                    {
                        folderRedirections = folderRedirectionReader55.Parse();
                    }
                    else
                    {
                        FolderRedirectionReader52 folderRedirectionReader52 = new FolderRedirectionReader52(ConfigFileLines, Configuration);
                        if (folderRedirectionReader52.IsCorrectVersion())
                        {
                            folderRedirections = folderRedirectionReader52.Parse();
                        }
                    }
                }
            }

            // If no layout matched, an empty list is stored and returned in place of null.
            if (folderRedirections == null)
            {
                folderRedirections = new List<FolderRedirection>();
            }
            Configuration.FolderRedirections = folderRedirections;

            return folderRedirections;
        }

        /// <summary>
        /// Twelve-column layout, reached only after the 685, 57 and 55 checks have all failed.
        /// </summary>
        internal class FolderRedirectionReader52 : ModuleReaderSimpleBase<FolderRedirection>
        {
            #region Fields
            /// <summary>
            /// Identical to the 55 reader's header, so this check alone cannot tell the two apart.
            /// The chain order and the extra portability test in the 55 reader decide which one
            /// runs.
            /// </summary>
            private const string FieldLine = "$scriptstart_redirection_field = \"filter_id\", \"shell_folder\", \"reset_flag\", \"target\", \"existing_files\", \"hide_existing\", \"sync_exclude\", \"only_migrate_primary\", \"sync_delete\", \"sync_bandwidth_limit\", \"sync_bandwidth_amount\", \"sync_bandwidth_unit\"";
            #endregion

            public FolderRedirectionReader52(string[] configFileLines, Configuration configuration)
                : base("scriptstart_redirection", 12, configFileLines, configuration)
            { }

            /// <summary>
            /// Looks through every ConfigFileLines entry for an exactly equal line, not just
            /// through SectionLines.
            /// </summary>
            public override bool IsCorrectVersion()
            {
                return ConfigFileLines.Contains(FieldLine);
            }

            /// <summary>
            /// Trace: 0 filter, 1 shell folder, 2 reset flag, 3 target path, 4 existing-files rule,
            /// 5 hide flag, 6 exclude text, 7 migrate flag, 8 delete flag, 9 bandwidth on/off, 10
            /// amount as Int32, 11 unit.
            /// </summary>
            protected override FolderRedirection ArrayToObject(string[] array)
            {
                FolderRedirection folderRedirection = new FolderRedirection();

                int x = -1;
                folderRedirection.Filter = GetFilter(array[++x]);
                folderRedirection.ShellFolder = GetEnum<ShellFolderType>(array[++x]);
                folderRedirection.ResetToDefault = GetBool(array[++x]);
                folderRedirection.RedirectToFolder = array[++x];
                folderRedirection.FileTransferRule = GetEnum<FolderRedirectFileTransferRuleType>(array[++x]);
                folderRedirection.HidePreviousPathAfterRedirect = GetBool(array[++x]);
                folderRedirection.Exclude = array[++x];
                folderRedirection.OnlyMigrateExistingFiles = GetBool(array[++x]);
                folderRedirection.RemoveExtraneousFiles = GetBool(array[++x]);
                folderRedirection.LimitBandwidth = GetBool(array[++x]);
                folderRedirection.BandwidthLimit = GetInt32(array[++x]);
                folderRedirection.BandwidthSize = GetEnum<BandwidthSizeType>(array[++x]);
                // The unit read in this layout is swapped: Kbps becomes Mbps and any other value
                // becomes Kbps. For example, a record whose unit parses to Mbps ends up as Kbps.
                folderRedirection.BandwidthSize = folderRedirection.BandwidthSize == BandwidthSizeType.Kbps ? BandwidthSizeType.Mbps : BandwidthSizeType.Kbps;

                return folderRedirection;
            }

            /// <summary>
            /// Replaces Configuration.FolderRedirections with the given list rather than appending
            /// to it.
            /// </summary>
            protected override void AddToConfig(List<FolderRedirection> items)
            {
                Configuration.FolderRedirections = items;
            }
        }

        /// <summary>
        /// Same twelve columns and the same field mapping as the 52 reader, except that the
        /// bandwidth unit is kept as read.
        /// </summary>
        internal class FolderRedirectionReader55 : ModuleReaderSimpleBase<FolderRedirection>
        {
            #region Fields
            private const string FieldLine =
                "$scriptstart_redirection_field = \"filter_id\", " +
                "\"shell_folder\", " +
                "\"reset_flag\", " +
                "\"target\", " +
                "\"existing_files\", " +
                "\"hide_existing\", " +
                "\"sync_exclude\", " +
                "\"only_migrate_primary\", " +
                "\"sync_delete\", " +
                "\"sync_bandwidth_limit\", " +
                "\"sync_bandwidth_amount\", " +
                "\"sync_bandwidth_unit\"";
            #endregion

            public FolderRedirectionReader55(string[] configFileLines, Configuration configuration)
                : base("scriptstart_redirection", 12, configFileLines, configuration)
            { }

            /// <summary>
            /// Needs two things: a line anywhere in the file that exactly equals the seven-name
            /// scriptstart_portability header, and the redirection header in this section. Without
            /// the portability line, the same section falls through to the 52 reader.
            /// </summary>
            public override bool IsCorrectVersion()
            {
                return ConfigFileLines.Contains("$scriptstart_portability_field = \"filter_id\", \"portability_action\", \"portability_id\", \"portability_apply_reg_rules\", \"portability_apply_fs_rules\", \"portability_save_path\", \"portability_uid\"") && SectionLines.Contains(FieldLine);
            }

            protected override FolderRedirection ArrayToObject(string[] array)
            {
                FolderRedirection folderRedirection = new FolderRedirection();

                int x = -1;
                folderRedirection.Filter = GetFilter(array[++x]);
                folderRedirection.ShellFolder = GetEnum<ShellFolderType>(array[++x]);
                folderRedirection.ResetToDefault = GetBool(array[++x]);
                folderRedirection.RedirectToFolder = array[++x];
                folderRedirection.FileTransferRule = GetEnum<FolderRedirectFileTransferRuleType>(array[++x]);
                folderRedirection.HidePreviousPathAfterRedirect = GetBool(array[++x]);
                folderRedirection.Exclude = array[++x];
                folderRedirection.OnlyMigrateExistingFiles = GetBool(array[++x]);
                folderRedirection.RemoveExtraneousFiles = GetBool(array[++x]);
                folderRedirection.LimitBandwidth = GetBool(array[++x]);
                folderRedirection.BandwidthLimit = GetInt32(array[++x]);
                folderRedirection.BandwidthSize = GetEnum<BandwidthSizeType>(array[++x]);

                return folderRedirection;
            }

            protected override void AddToConfig(List<FolderRedirection> items)
            {
                Configuration.FolderRedirections = items;
            }
        }

        /// <summary>
        /// Fourteen-column layout that adds only_sync_new and only_sync_local_shell_folders after
        /// sync_delete.
        /// </summary>
        internal class FolderRedirectionReader57 : ModuleReaderSimpleBase<FolderRedirection>
        {
            #region Fields
            private const string FieldLine =
                "$scriptstart_redirection_field = \"filter_id\", " +
                "\"shell_folder\", " +
                "\"reset_flag\", " +
                "\"target\", " +
                "\"existing_files\", " +
                "\"hide_existing\", " +
                "\"sync_exclude\", " +
                "\"only_migrate_primary\", " +
                "\"sync_delete\", " +
                "\"only_sync_new\", " +
                "\"only_sync_local_shell_folders\", " +
                "\"sync_bandwidth_limit\", " +
                "\"sync_bandwidth_amount\", " +
                "\"sync_bandwidth_unit\"";
            #endregion

            public FolderRedirectionReader57(string[] configFileLines, Configuration configuration)
                : base("scriptstart_redirection", 14, configFileLines, configuration)
            { }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine);
            }

            /// <summary>
            /// The two added flags sit at indices 9 and 10, which pushes the bandwidth flag, amount
            /// and unit to indices 11, 12 and 13.
            /// </summary>
            protected override FolderRedirection ArrayToObject(string[] array)
            {
                FolderRedirection folderRedirection = new FolderRedirection();

                int x = -1;
                folderRedirection.Filter = GetFilter(array[++x]);
                folderRedirection.ShellFolder = GetEnum<ShellFolderType>(array[++x]);
                folderRedirection.ResetToDefault = GetBool(array[++x]);
                folderRedirection.RedirectToFolder = array[++x];
                folderRedirection.FileTransferRule = GetEnum<FolderRedirectFileTransferRuleType>(array[++x]);
                folderRedirection.HidePreviousPathAfterRedirect = GetBool(array[++x]);
                folderRedirection.Exclude = array[++x];
                folderRedirection.OnlyMigrateExistingFiles = GetBool(array[++x]);
                folderRedirection.RemoveExtraneousFiles = GetBool(array[++x]);
                folderRedirection.OnlySyncNewFiles = GetBool(array[++x]);
                folderRedirection.OnlySyncLocalShellFolders = GetBool(array[++x]);
                // sync_bandwidth_limit is the on/off flag and sync_bandwidth_amount is the number,
                // so LimitBandwidth is a bool while BandwidthLimit holds the Int32.
                folderRedirection.LimitBandwidth = GetBool(array[++x]);
                folderRedirection.BandwidthLimit = GetInt32(array[++x]);
                folderRedirection.BandwidthSize = GetEnum<BandwidthSizeType>(array[++x]);

                return folderRedirection;
            }

            protected override void AddToConfig(List<FolderRedirection> items)
            {
                Configuration.FolderRedirections = items;
            }
        }

        /// <summary>
        /// Seventeen-column layout: the 57 columns followed by custom_path, session_isolation and
        /// redirection_type. Parse checks it first, so a section it matches never reaches the
        /// shorter layouts.
        /// </summary>
        internal class FolderRedirectionReader685 : ModuleReaderSimpleBase<FolderRedirection>
        {
            #region Fields
            private const string FieldLine =
                "$scriptstart_redirection_field = \"filter_id\", " +
                "\"shell_folder\", " +
                "\"reset_flag\", " +
                "\"target\", " +
                "\"existing_files\", " +
                "\"hide_existing\", " +
                "\"sync_exclude\", " +
                "\"only_migrate_primary\", " +
                "\"sync_delete\", " +
                "\"only_sync_new\", " +
                "\"only_sync_local_shell_folders\", " +
                "\"sync_bandwidth_limit\", " +
                "\"sync_bandwidth_amount\", " +
                "\"sync_bandwidth_unit\", " +
                "\"custom_path\", " +
                "\"session_isolation\", " +
                "\"redirection_type\"";
            #endregion

            public FolderRedirectionReader685(string[] configFileLines, Configuration configuration)
                : base("scriptstart_redirection", 17, configFileLines, configuration)
            { }

            public override bool IsCorrectVersion()
            {
                return SectionLines.Contains(FieldLine);
            }

            /// <summary>
            /// Indices 0 to 13 are read exactly as in the 57 layout. Index 14 gives CustomPath as
            /// text, 15 gives SessionIsolation as a bool, and 16 goes through GetEnum into
            /// RedirectionType.
            /// </summary>
            protected override FolderRedirection ArrayToObject(string[] array)
            {
                FolderRedirection folderRedirection = new FolderRedirection();

                int x = -1;
                folderRedirection.Filter = GetFilter(array[++x]);
                folderRedirection.ShellFolder = GetEnum<ShellFolderType>(array[++x]);
                folderRedirection.ResetToDefault = GetBool(array[++x]);
                folderRedirection.RedirectToFolder = array[++x];
                folderRedirection.FileTransferRule = GetEnum<FolderRedirectFileTransferRuleType>(array[++x]);
                folderRedirection.HidePreviousPathAfterRedirect = GetBool(array[++x]);
                folderRedirection.Exclude = array[++x];
                folderRedirection.OnlyMigrateExistingFiles = GetBool(array[++x]);
                folderRedirection.RemoveExtraneousFiles = GetBool(array[++x]);
                folderRedirection.OnlySyncNewFiles = GetBool(array[++x]);
                folderRedirection.OnlySyncLocalShellFolders = GetBool(array[++x]);
                folderRedirection.LimitBandwidth = GetBool(array[++x]);
                folderRedirection.BandwidthLimit = GetInt32(array[++x]);
                folderRedirection.BandwidthSize = GetEnum<BandwidthSizeType>(array[++x]);
                folderRedirection.CustomPath = array[++x];
                folderRedirection.SessionIsolation = GetBool(array[++x]);
                folderRedirection.Redirection = GetEnum<RedirectionType>(array[++x]);

                return folderRedirection;
            }

            protected override void AddToConfig(List<FolderRedirection> items)
            {
                Configuration.FolderRedirections = items;
            }
        }
    }
}
