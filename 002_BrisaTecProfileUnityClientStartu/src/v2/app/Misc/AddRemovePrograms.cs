/*
 * Registers the client in the Windows installed-programs list and removes that registration. The
 * constructor builds one WinAddRemoveProgramsData from the configured destination folder. Install
 * and Uninstall both hand that same object to the injected IWinAddRemovePrograms, so the entry
 * removed is the one written.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class AddRemovePrograms : IAddRemovePrograms
    {
        /// <summary>
        /// Used as the registration key, the comments and the display name alike.
        /// </summary>
        internal const string Key = "ProfileUnity Client";

        private readonly WinAddRemoveProgramsData _data;
        private readonly IWinAddRemovePrograms _winAddRemovePrograms;

        public AddRemovePrograms(IConfigurationManager configurationManager, IWinAddRemovePrograms winAddRemovePrograms)
        {
            _winAddRemovePrograms = winAddRemovePrograms;
            // Read once, at construction, so a destination that changes later is not reflected.
            // With destination D:\App, the uninstall string becomes
            // "D:\App\Client.NET\BrisaTec.ProfileUnity.Client.Startup.Update.exe" /Uninstall,
            // quoted so that spaces in the path survive.
            string destination = configurationManager.DestinationPathCalculated;
            string eleServicePath = Path.Combine(destination, @"Elevation\brisatec_elevation_service.exe");
            string unInstallPath = Path.Combine(destination, @"Client.NET\BrisaTec.ProfileUnity.Client.Startup.Update.exe");
            _data = new WinAddRemoveProgramsData
            {
                Key = Key,
                Comments = Key,
                DisplayIcon = eleServicePath + ",0",
                DisplayName = Key,
                Publisher = "Renvetor Labs",
                UninstallString = "\"" + unInstallPath + "\" /Uninstall",
                Destination = destination
            };
        }

        #region IAddRemovePrograms implementation

        [Log]
        public virtual void Install()
        {
            _winAddRemovePrograms.Install(_data);
        }

        [Log]
        public virtual void Uninstall()
        {
            _winAddRemovePrograms.Uninstall(_data);
        }

        #endregion
    }
}
