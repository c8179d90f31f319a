/*
 * Contract for mapping an array of command-line arguments onto a target object.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys.Shell
{
    public interface ICommandLineArgsManager
    {
        void Map(string[] args, object toObject);
    }
}
