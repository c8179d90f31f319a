/*
 * Reads portability settings written under the seven-column field header, which adds registry-rule
 * and filesystem-rule switches to the five-column layout. The base Parse skips rows with fewer
 * than seven items and maps the rest through ArrayToObject. The settings are only returned,
 * because AddToConfig is not overridden.
 */
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    internal class PortabilitySettingReader551637 : ModuleReaderSimpleBase<PortabilitySetting> {
        public PortabilitySettingReader551637(string[] configFileLines, Configuration configuration)
            : base("scriptstart_portability", 7, configFileLines, configuration) { }

        internal const string FieldLine = "$scriptstart_portability_field = \"filter_id\", \"portability_action\", \"portability_id\", \"portability_apply_reg_rules\", \"portability_apply_fs_rules\", \"portability_save_path\", \"portability_uid\"";

        public override bool IsCorrectVersion() {
            // The whole line must match exactly, so a header that differs only in spacing is
            // rejected.
            bool correct = SectionLines.Contains(FieldLine);
            return correct;
        }

        protected override PortabilitySetting ArrayToObject(string[] array) {
            PortabilitySetting fs = new PortabilitySetting();

            // The columns are taken in FieldLine order: filter, action, id, the two apply
            // switches, save path and uid. The other fields are fixed defaults.
            int i = -1;
            fs.Filter = GetFilter(array[++i]);
            fs.Action = GetEnum<PortabilityActionFlag>(array[++i]);
            fs.SaveOnce = false;
            fs.RestoreOnce = false;
            fs.Id = array[++i];
            fs.ApplyRegistryRules = GetBool(array[++i]);
            fs.IsolateSubkeys = false;
            fs.ApplyFilesystemRules = GetBool(array[++i]);
            fs.ApplyFilesystemRulesToLocalOnly = false;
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
