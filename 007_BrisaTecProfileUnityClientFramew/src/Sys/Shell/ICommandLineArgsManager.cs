/*
 * Maps an argument array onto a target object.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Shell
{
    public interface ICommandLineArgsManager
    {
        void Map(string[] args, object toObject);
    }
}
