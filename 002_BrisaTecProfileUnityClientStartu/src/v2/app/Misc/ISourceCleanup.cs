/*
 * One parameterless Run call with no result for the caller.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface ISourceCleanup
    {
        void Run();
    }
}
