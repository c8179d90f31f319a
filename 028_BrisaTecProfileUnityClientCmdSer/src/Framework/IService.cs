/*
 * Declares what a hosted service supplies: its name, flags for stop, pause, shutdown and
 * pre-shutdown support, a pre-shutdown timeout, an auto-log flag, and handlers for lifecycle,
 * custom commands and session changes.
 */
namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    public interface IService
    {
        string ServiceName { get; }

        bool CanStop { get; }
        bool CanPauseAndContinue { get; }
        bool CanShutdown { get; }
        bool CanPreShutdown { get; }

        uint PreShutdownTimeout { get; }
        bool AutoLog { get; }

        void OnStart(string[] args);
        void OnStop();
        void OnShutdown();
        void OnPreShutdown();
        void OnCustomCommand(int command);
        void OnSessionChange(SessionChangeEventArgs sessionChangeEventArgs);
    }
}
