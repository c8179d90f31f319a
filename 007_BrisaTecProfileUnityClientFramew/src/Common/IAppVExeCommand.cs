/*
 * Contract to check and enable AppV, report client health, and replay or reverse files;
 * ReplayWithConfig's two config paths default to null.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    public interface IAppVExeCommand
    {
        bool IsEnabled();
        void EnableAppV();
        void Reverse(string file, bool remove);
        void ReverseAll();
        bool AppVClientIsHealthy();
        void Replay(string file, bool globalScope);
        void ReplayWithConfig(string file, bool globalScope, string deploymentConfigPath = null, string userConfigPath = null);
    }
}
