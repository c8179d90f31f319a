/*
 * Reads portability settings written under the fourteen-column field header. This header adds
 * process_action_post_login after the action column and restore_once_tracking_path before uid. The
 * base Parse maps each value line with at least fourteen items to a PortabilitySetting through
 * ArrayToObject. The list is only returned, because AddToConfig is not overridden.
 */
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    internal class PortabilitySettingReader655 : ModuleReaderSimpleBase<PortabilitySetting> {
        public PortabilitySettingReader655(string[] configFileLines, Configuration configuration)
            : base("scriptstart_portability", 14, configFileLines, configuration) { }

        private const string FieldLine = "$scriptstart_portability_field = \"filter_id\", \"portability_action\", \"process_action_post_login\", \"portability_save_once\", \"portability_restore_once\", \"portability_id\", \"portability_apply_reg_rules\", \"portability_isolate_subkeys\", \"portability_apply_fs_rules\", \"portability_isolate_subdirectories\", \"portability_apply_fs_rules_local_only\", \"portability_save_path\", \"portability_restore_once_tracking_path\", \"portability_uid\"";

        public override bool IsCorrectVersion() {
            // The whole-line match picks this reader only for the exact fourteen-field header.
            bool correct = SectionLines.Contains(FieldLine);
            return correct;
        }

        protected override PortabilitySetting ArrayToObject(string[] array) {
            PortabilitySetting fs = new PortabilitySetting();

            // Each ++i takes the next column. Because process_action_post_login sits third, the
            // save-once column moves to the fourth position, and every later field shifts with it
            // compared with the twelve-column layout.
            int i = -1;
            fs.Filter = GetFilter(array[++i]);
            fs.Action = GetEnum<PortabilityActionFlag>(array[++i]);
            fs.ProcessActionPostLogin = GetBool(array[++i]);
            fs.SaveOnce = GetBool(array[++i]);
            fs.RestoreOnce = GetBool(array[++i]);
            fs.Id = array[++i];
            fs.ApplyRegistryRules = GetBool(array[++i]);
            fs.IsolateSubkeys = GetBool(array[++i]);
            fs.ApplyFilesystemRules = GetBool(array[++i]);
            fs.IsolateSubdirectories = GetBool(array[++i]);
            fs.ApplyFilesystemRulesToLocalOnly = GetBool(array[++i]);
            fs.SavePath = array[++i];
            // This is the first of these formats to read the tracking path from the file; the
            // older ones set it to null.
            fs.RestoreOnceTrackingPath = array[++i];
            fs.Uid = PathUtil.SanitizeFileName(array[++i]);
            // An action read as None becomes SaveAndRestore.
            if (fs.Action == PortabilityActionFlag.None) {
                fs.Action = PortabilityActionFlag.SaveAndRestore;
            }

            return fs;
        }
    }
}
