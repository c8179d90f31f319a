/*
 * Lets a caller overlay config-file settings onto any object, optionally reading them from a given
 * path.
 */
namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Common.Config
{
    public interface IConfigFileManager
    {
        void Update(object toObject, string file = null);
    }
}
