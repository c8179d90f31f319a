/*
 * Queries and controls a service: whether it is installed and running, start, stop with a timeout
 * in milliseconds, plus a SID and a user name.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Services.ClientService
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
