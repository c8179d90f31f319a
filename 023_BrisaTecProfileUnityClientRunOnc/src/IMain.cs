/*
 * Entry point the program resolves from the container and runs.
 */
namespace BrisaTec.ProfileUnity.Client.RunOnce
{
    internal interface IMain
    {
        void Run();
    }
}
