/*
 * Watching starts with WatchAndReset, given delaySetMs, and ends with StopWatching.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32
{
    public interface IChainLoadWatcher
    {
        void WatchAndReset(int delaySetMs);
        void StopWatching();
    }
}
