using System.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Services.CmdService
{
    /// <summary>
    /// Asks the running command service, through a custom service command, to restart the other
    /// services for the caller (which may lack the rights to do so itself).
    /// </summary>
    public class ProuNetCmdService : IProuNetCmdService
    {
        private const string ServiceName = "ProuNetCmdService";

        [Log]
        public virtual void RestartContainerService()
        {
            Send(CustomCommands.RestartContainerService);
        }

        [Log]
        public virtual void RestartClientAndContainerServices()
        {
            Send(CustomCommands.RestartClientAndContainerServices);
        }

        private static void Send(CustomCommands command)
        {
            using (var serviceController = new ServiceController(ServiceName))
            {
                serviceController.ExecuteCommand((int)command);
            }
        }
    }
}
