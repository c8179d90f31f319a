/*
 * Declares a startable, stoppable process monitor that raises created or destroyed events, and
 * pauses a process by ID, returning a flag that ResumeProcess takes back.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.CmdService.Framework
{
    enum ProcessChangeType
    {
        Created,
        Destroyed
    }

    interface IProcessMonitorManager
    {
        event EventHandler<ProcessChangedEventArgs> ProcessChanged;
        void Start();
        void Stop();
        bool PauseProcess(int processId);
        void ResumeProcess(int processId, bool pausedProcess);
    }
}
