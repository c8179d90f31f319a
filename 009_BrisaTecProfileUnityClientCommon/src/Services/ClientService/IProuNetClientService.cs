/*
 * Contract for checking whether a service is installed or running, starting it, stopping it within
 * a millisecond timeout, and reading its account identity.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Services.ClientService
{
    public interface IProuNetClientService
    {
        bool IsInstalled();

        bool IsRunning();
        void Start();
        void Stop(int timeoutInMs);
        bool IsUserSameAsService();
        string GetSid();
        string GetUsername();
    }
}
