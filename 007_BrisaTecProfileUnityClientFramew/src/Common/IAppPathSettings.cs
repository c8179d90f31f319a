/*
 * Exposes one read-only string setting, ProfileUnityRelativePath.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IAppPathSettings
    {
        string ProfileUnityRelativePath { get; }
    }
}
