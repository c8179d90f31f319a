/*
 * Defines the operations the command-line entry point dispatches to: checking and enabling AppV,
 * checking client health, and replaying or reversing packages.
 */
namespace BrisaTec.ProfileUnity.Client.AppV
{
  public interface IAppVUtil
  {
    bool IsEnabled();
    void EnableAppV();
    void Reverse(string file, bool remove, object appvClientPackageImpl=null);
    void ReverseAll();
    bool AppVClientIsHealthy();
    void Replay(string file, bool globalScope);
    void ReplayWithConfig(string file, bool globalScope, string deploymentConfigPath = null, string userConfigPath = null);
  }
}
