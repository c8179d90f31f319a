/*
 * Declares Deploy with a bool result and ReverseDeploy; ProfileManager implements this pair.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    internal interface IProfileManager
    {
        bool Deploy();
        void ReverseDeploy();
    }
}
