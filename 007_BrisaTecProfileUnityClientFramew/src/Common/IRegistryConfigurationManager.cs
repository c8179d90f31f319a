/*
 * Returns a RegistryConfiguration; the user SID is optional and defaults to null.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IRegistryConfigurationManager
    {
        RegistryConfiguration GetRegistryConfiguration(string userSid = null);
    }
}
