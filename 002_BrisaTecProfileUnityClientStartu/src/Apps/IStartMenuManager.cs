/*
 * A bool-returning Deploy and a ReverseDeploy without arguments or result.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface IStartMenuManager
	{
		bool Deploy();
		void ReverseDeploy();
	}
}
