/*
 * Declares one argument-free Run method that returns nothing.
 */
namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    public interface IProfileDiskHealthCheck
    {
        void Run();
    }
}
