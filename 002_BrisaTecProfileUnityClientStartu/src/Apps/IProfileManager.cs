/*
 * Implemented by ProfileManager, whose Deploy returns the base deployment result.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface IProfileManager
	{
		bool Deploy();
		void ReverseDeploy();
	}
}
