using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.CmdService
{
    /// <summary>
    /// RunInstallerAttribute lets ManagedInstallerClass find this installer by reflection during
    /// /install and /uninstall.
    /// </summary>
    [RunInstaller(true)]
    public class CmdServiceInstaller : Installer
    {
        private readonly ServiceProcessInstaller _processInstaller;
        private readonly ServiceInstaller _serviceInstaller;

        public CmdServiceInstaller()
        {
            // Instantiate installers for process and services.
            _processInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstaller();

            // The services run under the system account.
            _processInstaller.Account = ServiceAccount.LocalSystem;
            // The services are started automatically.
            _serviceInstaller.StartType = ServiceStartMode.Automatic;

            // ServiceName must equal those on ServiceBase derived classes.
            _serviceInstaller.ServiceName = "ProuNetCmdService";
            // The name shown in the service console; the lookup key is ServiceName.
            _serviceInstaller.DisplayName = "Renvetor Labs Command Service";

            // Add installers to collection. Order is not important.
            Installers.Add(_serviceInstaller);
            // Both installers must be in the collection, or the service is registered without an
            // account or not at all.
            Installers.Add(_processInstaller);
        }
    }
}
