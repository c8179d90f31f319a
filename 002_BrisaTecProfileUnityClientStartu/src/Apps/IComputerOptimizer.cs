/*
 * Parameterless Deploy and ReverseDeploy operations, both returning nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface IComputerOptimizer
	{
		void Deploy();
		void ReverseDeploy();
	}
}
