using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Module.Shortcuts.V1;
using BrisaTec.ProfileUnity.Client.Module.Shortcuts.V2;

namespace BrisaTec.ProfileUnity.Client.Module.Shortcuts
{
    /// <summary>
    /// Hands the shortcut items to the module version the ShortcutModuleVersion setting names:
    /// "2" or "V2" the V2 module, anything else (blank included) V1.
    /// </summary>
    class ShortcutModule : IShortcutModule
    {
        private readonly ISettingsManager _settingsManager;
        private readonly IShortcutModuleV1 _shortcutModuleV1;
        private readonly IShortcutModuleV2 _shortcutModuleV2;

        public ShortcutModule(ISettingsManager settingsManager, IShortcutModuleV1 shortcutModuleV1, IShortcutModuleV2 shortcutModuleV2)
        {
            _settingsManager = settingsManager;
            _shortcutModuleV1 = shortcutModuleV1;
            _shortcutModuleV2 = shortcutModuleV2;
        }

        public virtual void Logon(IList<Client.Common.Model.Shortcut> shortcuts, string ini)
        {
            // The setting is read again on every call, so Logon and PostLogon each use the version
            // set at the time they run.
            if (UseV2) _shortcutModuleV2.Logon(shortcuts, ini);
            else _shortcutModuleV1.Logon(shortcuts, ini);
        }

        public virtual void PostLogon(IList<Client.Common.Model.Shortcut> shortcuts)
        {
            if (UseV2) _shortcutModuleV2.PostLogon(shortcuts);
            else _shortcutModuleV1.PostLogon(shortcuts);
        }

        private bool UseV2
        {
            get
            {
                // A null setting is treated as blank. The value is trimmed, and "V2" is matched
                // ignoring case, so " v2 " also selects V2.
                var version = (_settingsManager.ShortcutModuleVersion ?? "").Trim();
                return version == "2" || version.Equals("V2", System.StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
