/*
 * Two parameterless operations, Deploy and ReverseDeploy, neither returning a value.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
	interface IAddRemoveProgramsManager
	{
		void Deploy();
		void ReverseDeploy();
	}
}
