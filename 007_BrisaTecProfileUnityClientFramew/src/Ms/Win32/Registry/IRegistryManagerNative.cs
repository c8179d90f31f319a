/*
 * Extends IRegistryManager with a settable Access32BitRegistry flag.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry
{
    public interface IRegistryManagerNative : IRegistryManager
    {
        bool Access32BitRegistry { get; set; }
    }
}
