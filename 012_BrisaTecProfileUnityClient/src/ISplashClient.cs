/*
 * Declares starting, updating with message and progress, and killing a splash client.
 */
namespace BrisaTec.ProfileUnity.Client
{
    public interface ISplashClient
    {
        void RunAsync();
        void Send(string message, int progress, string iniFileName);
        void Kill();
    }
}
