/*
 * Contract for the single entry point that performs the requested service action.
 */
namespace BrisaTec.ProfileUnity.Client.ServiceManager
{
    internal interface IService
    {
        void Run();
    }
}
