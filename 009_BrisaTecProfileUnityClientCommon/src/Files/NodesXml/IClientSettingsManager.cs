/*
 * Contract for obtaining ClientSettings; the configuration source path is optional.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Files.NodesXml
{
    public interface IClientSettingsManager
    {
        ClientSettings Get(bool updateCache, string configSourcePathCalculated = null);
    }
}
