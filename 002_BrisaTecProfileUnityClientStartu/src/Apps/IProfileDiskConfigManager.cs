/*
 * Deploy returns a bool, alongside a parameterless ReverseDeploy with no result.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface IProfileDiskConfigManager
	{
		bool Deploy();
		void ReverseDeploy();
	}
}
