/*
 * Defines the custom service command codes alongside a contract issuing both restart requests.
 */
using System.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Common.Services.CmdService
{
    public enum CustomCommands
    {
        /// <summary>
        /// Windows accepts custom service control codes only from 128 through 255.
        /// </summary>
        RestartContainerService = 129,
        RestartClientAndContainerServices = 130,
    }

    public interface IProuNetCmdService
    {
        void RestartContainerService();
        void RestartClientAndContainerServices();
    }
}
