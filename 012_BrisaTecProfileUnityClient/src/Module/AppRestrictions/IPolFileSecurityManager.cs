/*
 * Declares one Apply operation taking a file name with its path.
 */
namespace BrisaTec.ProfileUnity.Client.Module.AppRestrictions
{
    internal interface IPolFileSecurityManager
    {
        void Apply(string fileNameAndPath);
    }
}
