/*
 * Declares a restore call that takes only a path string and returns nothing.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore
{
    internal interface IClassicArchiveRegistryRestore
    {
        void Restore(string path);
    }
}
