/*
 * Contract with a single RunAsync member that takes no arguments.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface ISplashExeCommand
    {
        void RunAsync();
    }
}
