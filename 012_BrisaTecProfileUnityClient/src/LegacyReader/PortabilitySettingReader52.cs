/*
 * Reads portability settings written under the five-column field header. The base Parse splits
 * each value line and passes every row with at least five items to ArrayToObject. AddToConfig is
 * left empty here, so the settings are only returned.
 */
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    internal class PortabilitySettingReader52 : ModuleReaderSimpleBase<PortabilitySetting> {
        public PortabilitySettingReader52(string[] configFileLines, Configuration configuration)
            : base("scriptstart_portability", 5, configFileLines, configuration) { }

        private const string FieldLine = "$scriptstart_portability_field = \"filter_id\", \"portability_action\", \"portability_id\", \"portability_save_path\", \"portability_uid\"";

        public override bool IsCorrectVersion() {
            // The whole line must match exactly, so any change in spacing or field order fails the
            // check.
            bool correct = SectionLines.Contains(FieldLine);
            return correct;
        }

        protected override PortabilitySetting ArrayToObject(string[] array) {
            PortabilitySetting fs = new PortabilitySetting();

            // Each ++i takes the next column, so a row "a", "b", "c", "d", "e" fills Filter,
            // Action, Id, SavePath and Uid in that order. Fields this format lacks get fixed
            // defaults.
            int i = -1;
            fs.Filter = GetFilter(array[++i]);
            fs.Action = GetEnum<PortabilityActionFlag>(array[++i]);
            fs.SaveOnce = false;
            fs.RestoreOnce = false;
            fs.Id = array[++i];
            fs.ApplyRegistryRules = true;
            fs.IsolateSubkeys = false;
            fs.ApplyFilesystemRules = true;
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
