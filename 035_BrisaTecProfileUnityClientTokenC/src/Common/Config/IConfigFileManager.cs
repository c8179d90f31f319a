/*
 * Overlays settings from a config file, the default one or a given one, onto an object.
 */
namespace BrisaTec.ProfileUnity.Client.TokenCache.Common.Config
{
    public interface IConfigFileManager
    {
        void Update(object toObject, string file = null);
    }
}
