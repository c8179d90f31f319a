/*
 * Registers the license service with the Windows installer. RunInstaller lets install tools find
 * this class, and its constructor sets up a process installer running as LocalSystem and a service
 * installer that starts automatically under the fixed service and display names.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.License.Service
{
    [RunInstaller(true)]
    public class InstallerSetup : Installer
    {
        #region Private variables

        private readonly ServiceProcessInstaller _processInstaller;
        private readonly ServiceInstaller _serviceInstaller;

        #endregion

        #region Constructors

        public InstallerSetup()
        {
            _processInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstaller();

            _processInstaller.Account = ServiceAccount.LocalSystem;
            _serviceInstaller.StartType = ServiceStartMode.Automatic;
            _serviceInstaller.ServiceName = "ProuNetClientLicenseService";
            _serviceInstaller.DisplayName = "Renvetor Labs Client License Service";

            // Both go into Installers so that the install registers the account setting and the
            // service together.
            Installers.Add(_processInstaller);
            Installers.Add(_serviceInstaller);
        }

        #endregion
    }
}
