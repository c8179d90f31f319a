/*
 * Deploy returns a bool; ReverseDeploy takes nothing and returns nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface IElevationManager
	{
		bool Deploy();
		void ReverseDeploy();
	}
}
