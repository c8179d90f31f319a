/*
 * Declares the same logon and post-logon shortcut calls as the other shortcut interfaces, and adds
 * ShortcutPaths, which returns a list of path strings.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Shortcuts.V2
{
   interface IShortcutModuleV2
   {
      void Logon(IList<Client.Common.Model.Shortcut> shortcuts, string ini);
      void PostLogon(IList<Client.Common.Model.Shortcut> shortcuts);
      List<string> ShortcutPaths();
   }
}
