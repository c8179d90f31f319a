/*
 * Offline checking, where IsOffline's useCachedValue defaults to true.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Net
{
	public interface INetworkConnectivityChecker
	{
	    void RunIsOfflineTask(int timeoutMs, string dnsEntry);
        bool IsOffline(bool useCachedValue = true);
    }
}
