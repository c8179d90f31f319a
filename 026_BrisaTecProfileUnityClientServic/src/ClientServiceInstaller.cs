/*
 * Lets the framework installer register this executable as an automatically started Windows
 * service running under a user account, using the name constants from ClientService. Main's
 * /install and /uninstall switches reach this class through the RunInstaller attribute.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Service
{
    [RunInstaller(true)]
    public class ClientServiceInstaller : Installer
    {
        private readonly ServiceProcessInstaller _processInstaller;
        private readonly ServiceInstaller _serviceInstaller;

        public ClientServiceInstaller()
        {
            _processInstaller = new ServiceProcessInstaller();
            _serviceInstaller = new ServiceInstaller();

            _processInstaller.Account = ServiceAccount.User;
            _serviceInstaller.StartType = ServiceStartMode.Automatic;
            _serviceInstaller.ServiceName = ClientService.Name;
            _serviceInstaller.DisplayName = ClientService.DisplayName;
            Installers.Add(_serviceInstaller);
            Installers.Add(_processInstaller);
        }
    }
}
