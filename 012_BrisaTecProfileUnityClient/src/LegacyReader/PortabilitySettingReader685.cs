/*
 * Reads portability settings written under the seventeen-column field header, which appends
 * force_save and force_restore after uid. The base Parse maps each value line with at least
 * seventeen items through ArrayToObject. That method sets every PortabilitySetting field from a
 * column, then applies the None-to-SaveAndRestore default. The list is only returned, because
 * AddToConfig is not overridden.
 */
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    internal class PortabilitySettingReader685 : ModuleReaderSimpleBase<PortabilitySetting> {
        public PortabilitySettingReader685(string[] configFileLines, Configuration configuration)
            : base("scriptstart_portability", 17, configFileLines, configuration) { }

        private const string FieldLine = "$scriptstart_portability_field = \"filter_id\", \"portability_action\", \"process_action_post_login\", \"portability_save_once\", \"portability_restore_once\", \"portability_id\", \"portability_apply_reg_rules\", \"portability_isolate_subkeys\", \"portability_use_vss\", \"portability_apply_fs_rules\", \"portability_isolate_subdirectories\", \"portability_apply_fs_rules_local_only\", \"portability_save_path\", \"portability_restore_once_tracking_path\", \"portability_uid\", \"portability_force_save\", \"portability_force_restore\"";

        public override bool IsCorrectVersion() {
            // The whole-line match picks this reader only when both force columns follow uid,
            // exactly as in FieldLine.
            bool correct = SectionLines.Contains(FieldLine);
            return correct;
        }

        protected override PortabilitySetting ArrayToObject(string[] array) {
            PortabilitySetting fs = new PortabilitySetting();

            // The first fifteen reads have the same order as the fifteen-column format. The last
            // two columns, at indexes 15 and 16, become ForceSave and ForceRestore.
            int i = -1;
            fs.Filter = GetFilter(array[++i]);
            fs.Action = GetEnum<PortabilityActionFlag>(array[++i]);
            fs.ProcessActionPostLogin = GetBool(array[++i]);
            fs.SaveOnce = GetBool(array[++i]);
            fs.RestoreOnce = GetBool(array[++i]);
            fs.Id = array[++i];
            fs.ApplyRegistryRules = GetBool(array[++i]);
            fs.IsolateSubkeys = GetBool(array[++i]);
            fs.UseVss = GetBool(array[++i]);
            fs.ApplyFilesystemRules = GetBool(array[++i]);
            fs.IsolateSubdirectories = GetBool(array[++i]);
            fs.ApplyFilesystemRulesToLocalOnly = GetBool(array[++i]);
            fs.SavePath = array[++i];
            fs.RestoreOnceTrackingPath = array[++i];
            fs.Uid = PathUtil.SanitizeFileName(array[++i]);
            // Because these come after uid, a row with only fifteen items never gets here; the
            // base Parse drops any row shorter than seventeen items.
            fs.ForceSave = GetBool(array[++i]);
            fs.ForceRestore = GetBool(array[++i]);
            // An action read as None becomes SaveAndRestore.
            if (fs.Action == PortabilityActionFlag.None) {
                fs.Action = PortabilityActionFlag.SaveAndRestore;
            }

            return fs;
        }
    }
}
