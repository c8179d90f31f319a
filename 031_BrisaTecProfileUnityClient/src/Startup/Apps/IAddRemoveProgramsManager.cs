/*
 * Declares a component's Deploy and ReverseDeploy operations, neither returning a value.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal interface IAddRemoveProgramsManager
    {
        void Deploy();
        void ReverseDeploy();
    }
}
