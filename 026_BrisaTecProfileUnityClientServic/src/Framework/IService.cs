/*
 * Lifecycle contract that both runners drive: the console runner for /debug and the Windows
 * service runner otherwise.
 */
namespace BrisaTec.ProfileUnity.Client.Service.Framework
{
    public interface IService
    {
        string ServiceName { get; }
        bool CanStop { get; }
        bool CanPauseAndContinue { get; }
        bool AutoLog { get; }

        void OnStart(string[] args);
        void OnStop();
        void OnPreShutdown();
        void OnShutdown();
        void OnSessionChange(SessionChangeEventArgs sessionChangeEventArgs);
    }
}
