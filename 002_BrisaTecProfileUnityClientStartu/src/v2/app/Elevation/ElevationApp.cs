/*
 * Decides, from an install flag and a version file, whether the elevation package needs its files
 * extracted and its service registered. Install stops early unless the flag is at least Deploy. It
 * then asks the app installer for the current status of the Elevation folder. None reinstalls only
 * the service, InstallNeeded extracts the zip and then installs the service, and UpdateNeeded
 * removes both first and then does the same. Any other status leaves things unchanged. Uninstall
 * removes the service before its files.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Elevation
{
    internal class ElevationApp : IElevationApp   
    {
        /// <summary>
        /// This matches the "Elevation" folder literal in ElevationZip and
        /// BrisatecElevationService, so all three resolve the same destination folder.
        /// </summary>
        public const string SubFolder = "Elevation";

        private readonly IAppInstaller _appInstaller;
        private readonly string _destination;
        private readonly IElevationZip _elevationZip;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly IBrisatecElevationService _brisatecElevationService;
        private readonly string _versionFileName;

        public ElevationApp(IElevationZip elevationZip, IBrisatecElevationService brisatecElevationService, IAppInstaller appInstaller, IConfigurationManager configurationManager, ILogManager logManager)
        {
            _elevationZip = elevationZip;
            _brisatecElevationService = brisatecElevationService;
            _appInstaller = appInstaller;
            _logManager = logManager;
            _versionFileName = configurationManager.ElevationVersionFileName;
            _installFlag = configurationManager.InstallElevation;
            _destination = Path.Combine(configurationManager.DestinationPathCalculated, SubFolder);
        }

        #region IElevationApp members
        [Log]
        public virtual void Install()
        {            
            if (!_installFlag.AtLeast(InstallFlag.Deploy))
            {
                _logManager.WriteDebug($"installFlag: '{_installFlag}', done");
                return;
            }
            
            var currentInstallStatus = _appInstaller.GetCurrentInstallStatus(_destination, _versionFileName);

            _logManager.WriteDebug($"currentInstallStatus : {currentInstallStatus}");

            //Non-existent
            if (currentInstallStatus == CurrentInstallStatus.None)
            {
                _brisatecElevationService.Install();
            }
            else if (currentInstallStatus == CurrentInstallStatus.InstallNeeded)
            {
                // Files are extracted before the service install because that step repairs the
                // config file inside this folder.
                _elevationZip.Install();
                _brisatecElevationService.Install();
            }
            else if (currentInstallStatus == CurrentInstallStatus.UpdateNeeded)
            {
                Uninstall();
                _elevationZip.Install();
                _brisatecElevationService.Install();
            }
        }
        [Log]
        public virtual void Uninstall()
        {
            // The service is removed before the folder it runs from is cleared.
            _brisatecElevationService.Uninstall();
            _elevationZip.Uninstall();
        }
        #endregion
    }
}
