/*
 * Declares the logon entry point for the desktop Start Menu module. The caller passes the full
 * option list, and the implementation chooses by each option's filter which ones to apply.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.DesktopStartupMenu
{
    #region Using

    #region SystemUsings

    #endregion

    #region FrameworkUsings

    #endregion

    #region CoreUsings

    #endregion

    #region ProjectUsings

    using Model;

    #endregion
    #endregion

    internal interface IDesktopStartupMenuModule
    {
        void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.DesktopStartMenu> _options);
    }
}
