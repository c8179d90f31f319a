/*
 * Contract that reports only whether the agent is installed, as a boolean.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Services
{
    public interface IPhotonAgentService
    {
        bool IsInstalled();
    }
}
