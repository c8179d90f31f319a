/*
 * Contract for a hosted service: a runner copies its name and capability flags, then forwards
 * start, stop, preshutdown, shutdown and session-change callbacks to it.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service.Framework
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
