/*
 * Starts and stops watching; the delay passed to Watch defaults to zero milliseconds.
 */
namespace BrisaTec.ProfileUnity.Client.License.Service.Messaging
{
    public interface IMqConnectionRegWatcher
    {
        void Watch(int delaySetMs = 0);
        void StopWatching();
    }
}
