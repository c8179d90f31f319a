using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32
{
    /// <summary>
    /// Checks the Winlogon Userinit value every delaySetMs and puts the product's userinit.exe
    /// back when something else (an installer, a policy) has taken it out.
    /// </summary>
    public class ChainLoadWatcher : IChainLoadWatcher
    {
        private readonly IAppPaths _appPaths;
        private readonly ChainLoadManager _chainLoadManager;
        private readonly ILogManager _logManager;
        private Timer _timer;

        public ChainLoadWatcher(IAppPaths appPaths, ILogManager logManager, IRegistryManager registryManager)
        {
            _appPaths = appPaths;
            _logManager = logManager;
            _chainLoadManager = new ChainLoadManager(logManager, registryManager);
        }

        public void WatchAndReset(int delaySetMs)
        {
            StopWatching();
            _timer = new Timer(state => Reset(), null, 0, delaySetMs);
        }

        public void StopWatching()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void Reset()
        {
            // The install folder is the one holding Client.NET.
            var profileUnityPath = Path.GetDirectoryName(_appPaths.ClientDotNetPath);
            var ours = Path.Combine(profileUnityPath, ChainLoadManager.UserInitExe);
            if (_chainLoadManager.Entries(ChainLoadManager.UserInitValue).Any(x => ChainLoadManager.Same(x, ours)))
                return;
            _logManager.WriteWarning("Userinit no longer runs " + ours + ", setting it again");
            _chainLoadManager.SetUserInit(profileUnityPath, null);
        }
    }
}
