/*
 * Single-operation contract: a parameterless Run that returns nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    interface IMpr
    {
        void Run();
    }
}
