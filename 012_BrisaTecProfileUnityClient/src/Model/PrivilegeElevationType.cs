/*
 * Distinguishes whether a privilege elevation rule targets an installer or an application.
 * Installer is 0 and so the default, and each member carries an EnumDescription display name.
 */
using LW.Types;
using LwCommon.Utilities;
using BrisaTec.ProfileUnity.Common.Lib;
using System.DirectoryServices;
using System.Security.Principal;
using LW.Extensions;
using BrisaTec.ProfileUnity.Client.Lib;
using BrisaTec.ProfileUnity.AzureCommon;
using LwWpC.DataAccess;
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum PrivilegeElevationType
    {
        [EnumDescription(Name = "Installer", Description = "")]
        Installer = 0,
        [EnumDescription(Name = "Application", Description = "")]
        Application = 1
    }
}
