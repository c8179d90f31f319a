/*
 * Contract that starts cleanup asynchronously, optionally only when it is not already running.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    public interface IShortcutCleanupExe
    {
        void RunAsync(bool ifNotAlreadyRunning);
    }
}
