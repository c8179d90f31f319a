/*
 * Reads portability settings written under the ten-column field header, which adds save-once,
 * restore-once and local-only filesystem switches. The base Parse turns each value line with at
 * least ten items into one PortabilitySetting through ArrayToObject. The list is only returned,
 * because AddToConfig is not overridden.
 */
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    internal class PortabilitySettingReader57 : ModuleReaderSimpleBase<PortabilitySetting> {
        public PortabilitySettingReader57(string[] configFileLines, Configuration configuration)
            : base("scriptstart_portability", 10, configFileLines, configuration) { }

        private const string FieldLine = "$scriptstart_portability_field = \"filter_id\", \"portability_action\", \"portability_save_once\", \"portability_restore_once\", \"portability_id\", \"portability_apply_reg_rules\", \"portability_apply_fs_rules\", \"portability_apply_fs_rules_local_only\", \"portability_save_path\", \"portability_uid\"";

        public override bool IsCorrectVersion() {
            // The whole-line match picks this reader only when the header lists exactly these ten
            // fields in this order.
            bool correct = SectionLines.Contains(FieldLine);
            return correct;
        }

        protected override PortabilitySetting ArrayToObject(string[] array) {
            PortabilitySetting fs = new PortabilitySetting();

            // Each ++i takes the next column, so the ten reads must follow FieldLine order.
            // IsolateSubkeys and RestoreOnceTrackingPath are not in this format and get fixed
            // defaults.
            int i = -1;
            fs.Filter = GetFilter(array[++i]);
            fs.Action = GetEnum<PortabilityActionFlag>(array[++i]);
            fs.SaveOnce = GetBool(array[++i]);
            fs.RestoreOnce = GetBool(array[++i]);
            fs.Id = array[++i];
            fs.ApplyRegistryRules = GetBool(array[++i]);
            fs.IsolateSubkeys = false;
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
