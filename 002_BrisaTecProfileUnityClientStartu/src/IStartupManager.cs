/*
 * Parameterless Deploy and ReverseDeploy operations that return no values.
 */
namespace BrisaTec.ProfileUnity.Client.Startup
{
    interface IStartupManager
    {
        void Deploy();
        void ReverseDeploy();
    }
}
