/*
 * Declares one call that maps a command-line argument array onto a caller-given object.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Shell
{
    public interface ICommandLineArgsManager
    {
        void Map(string[] args, object toObject);
    }
}
