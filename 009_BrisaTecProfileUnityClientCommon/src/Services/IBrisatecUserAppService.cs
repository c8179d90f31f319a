/*
 * Contract giving a user application's name and checking, starting or stopping it.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Services
{
    public interface IBrisatecUserAppService
    {
        string Name();
        bool IsInstalled();

        void Start();
        void Stop(int timeoutInMs);
    }
}
