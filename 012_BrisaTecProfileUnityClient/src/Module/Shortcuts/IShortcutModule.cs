/*
 * Declares shortcut handling at logon, with the shortcut list and an ini string, and at
 * post-logon, with the list only.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework;
using BrisaTec.ProfileUnity.Client.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Shortcuts
{
   interface IShortcutModule
   {
      void Logon(IList<Client.Common.Model.Shortcut> shortcuts, string ini);
      void PostLogon(IList<Client.Common.Model.Shortcut> shortcuts);

   }

}
