/*
 * Declares a top-level void Deploy and void ReverseDeploy pair.
 */
namespace BrisaTec.ProfileUnity.Client.Startup
{
    internal interface IStartupManager
    {
        void Deploy();
        void ReverseDeploy();
    }
}
