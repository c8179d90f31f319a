/*
 * Declares a single parameterless Run operation with no result.
 */
namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    internal interface IAddMiscToRegistry
    {
        void Run();
    }
}
