/*
 * Implemented by FlexAppManager; Deploy takes a bool and returns a bool.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface IFlexAppManager
	{
		bool Deploy(bool isDotNet452IsInstalled);
		void ReverseDeploy();
	}
}
