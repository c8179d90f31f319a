/*
 * Declares Deploy with a bool result and a void ReverseDeploy for one component.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal interface IClientDotNetManager
    {
        bool Deploy();
        void ReverseDeploy();
    }
}
