using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Module.Shortcuts.V1;

namespace BrisaTec.ProfileUnity.Client.Module.Shortcuts.V2
{
    /// <summary>
    /// The shortcut module that also tells where its shortcuts live (AppRestrictions searches
    /// those folders for links to a restricted target). Creating and removing shortcuts is the V1
    /// module's work.
    /// </summary>
    class ShortcutModuleV2 : ShortcutModuleV1, IShortcutModuleV2
    {
        public ShortcutModuleV2(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler,
                                IPostFlightManager postFlightManager, IComputerInfo computerInfo,
                                ICommandLineManager commandLineManager, IShortcutExe shortcutExe,
                                IFilesystemSearch safeFilesystemSearch, IPinnerExe pinnerExe, ISettingsManager settingsManager)
            : base(logManager, filterModule, moduleErrorHandler, postFlightManager, computerInfo, commandLineManager,
                   shortcutExe, safeFilesystemSearch, pinnerExe, settingsManager)
        {
        }

        /// <summary>
        /// Every location a shortcut item can name that resolves on this machine.
        /// </summary>
        public List<string> ShortcutPaths()
        {
            var paths = new List<string>();
            foreach (ShortcutLocationType location in Enum.GetValues(typeof(ShortcutLocationType)))
            {
                try
                {
                    paths.Add(GetLocation(location));
                }
                catch (Exception)
                {
                    // A folder this machine does not have holds no shortcuts.
                }
            }

            return paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
