/*
 * Cleans up FlexApp directories through IFlexAppDirManager. On install it first checks the service
 * manager, so cleanup runs only while the client service is not active.
 */
using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    /// <summary>
    /// Cleanup the containers
    /// </summary>
    internal class FlexAppDiaCleanup : IFlexAppDiaCleanup
    {
        public FlexAppDiaCleanup(IServiceManager serviceManager,IFlexAppDirManager flexAppDirManager)
        {
            _serviceManager = serviceManager;
            _flexAppDirManager = flexAppDirManager;
        }

        private readonly IServiceManager _serviceManager;
        private readonly IFlexAppDirManager _flexAppDirManager;

        [Log]
        public virtual void Install()
        {
            // Cleanup runs only when the service is not installed or reports Stopped. Any other
            // status, including a pending one, skips both calls.
            if ((!_serviceManager.IsInstalled(ProuNetClientService.ServiceName)
                || (_serviceManager.GetStatus(ProuNetClientService.ServiceName) == ServiceControllerStatus.Stopped)))
            {
                _flexAppDirManager.CleanupOld();
                _flexAppDirManager.CleanupMount();
            }
        }

        [Log]
        public virtual void Uninstall()
        {
            // Uninstall removes everything regardless of the service's state.
            _flexAppDirManager.CleanupAll();
        }
    }
}
