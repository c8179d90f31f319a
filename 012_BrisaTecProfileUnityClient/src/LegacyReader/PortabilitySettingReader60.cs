/*
 * Reads portability settings written under the eleven-column field header, which inserts
 * isolate_subkeys after apply_reg_rules. The base Parse filters and splits the value lines and
 * maps each row of at least eleven items through ArrayToObject. The settings are only returned,
 * because AddToConfig keeps its empty base body.
 */
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    internal class PortabilitySettingReader60 : ModuleReaderSimpleBase<PortabilitySetting> {
        public PortabilitySettingReader60(string[] configFileLines, Configuration configuration)
            : base("scriptstart_portability", 11, configFileLines, configuration) { }

        private const string FieldLine = "$scriptstart_portability_field = \"filter_id\", \"portability_action\", \"portability_save_once\", \"portability_restore_once\", \"portability_id\", \"portability_apply_reg_rules\", \"portability_isolate_subkeys\", \"portability_apply_fs_rules\", \"portability_apply_fs_rules_local_only\", \"portability_save_path\", \"portability_uid\"";

        public override bool IsCorrectVersion() {
            // The whole-line match separates this header from the ten-column one, which lacks only
            // isolate_subkeys.
            bool correct = SectionLines.Contains(FieldLine);
            return correct;
        }

        protected override PortabilitySetting ArrayToObject(string[] array) {
            PortabilitySetting fs = new PortabilitySetting();

            // The reads must follow FieldLine order. isolate_subkeys is the seventh column, so it
            // comes right after apply_reg_rules, and every later column shifts by one compared
            // with the ten-column layout.
            int i = -1;
            fs.Filter = GetFilter(array[++i]);
            fs.Action = GetEnum<PortabilityActionFlag>(array[++i]);
            fs.SaveOnce = GetBool(array[++i]);
            fs.RestoreOnce = GetBool(array[++i]);
            fs.Id = array[++i];
            fs.ApplyRegistryRules = GetBool(array[++i]);
            fs.IsolateSubkeys = GetBool(array[++i]);
            fs.ApplyFilesystemRules = GetBool(array[++i]);
            fs.ApplyFilesystemRulesToLocalOnly = GetBool(array[++i]);
            fs.SavePath = array[++i];
            fs.RestoreOnceTrackingPath = null;
            fs.Uid = PathUtil.SanitizeFileName(array[++i]);
            // An action read as None becomes SaveAndRestore.
            if (fs.Action == PortabilityActionFlag.None) {
                fs.Action = PortabilityActionFlag.SaveAndRestore;
            }

            return fs;
        }
    }
}
