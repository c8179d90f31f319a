using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework;
using Shell32;
using BrisaTec.ProfileUnity.Client.Framework.ShellFolders;
using BrisaTec.ProfileUnity.Client.Framework.Convert;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.FileProcessing;

namespace BrisaTec.ProfileUnity.Client.Module.Shortcuts
{
   interface IShortcutModule
   {
      /// <summary>
      /// Creates the configured shortcuts at logon.
      /// </summary>
      void Logon(IList<Common.Model.Shortcut> shortcuts, string ini);
      void PostLogon(IList<Common.Model.Shortcut> shortcuts);

   }

}
