/*
 * Applies or removes the chain-load configuration through IChainLoadManager. The destination
 * folder and the file to replace both come from configuration.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class ChainLoader : IChainLoader
    {
        private readonly IChainLoadManager _chainLoadManager;
        private readonly ILogManager _logManager;
        private readonly IConfigurationManager _configurationManager;

        public ChainLoader(IChainLoadManager chainLoadManager, IConfigurationManager configurationManager, ILogManager logManager)
        {
            _chainLoadManager = chainLoadManager;
            _configurationManager = configurationManager;
            _logManager = logManager;
        }

        [Log]
        public virtual void Install()
        {
            // When RunChainLoader is off, Install does nothing and leaves any earlier
            // configuration in place.
            if (!_configurationManager.RunChainLoader)
            {
                _logManager.WriteDebug("runchainloader is false, done");
                return;
            }

            // Calling Unconfigure with the same destination and file before Configure means a
            // repeated Install starts from the state that Uninstall produces.
            Uninstall();
            _chainLoadManager.Configure(_configurationManager.DestinationPathCalculated, _configurationManager.UserInitToReplaceFileNameAndPath, _configurationManager.SkipApplicationSetup);
        }

        [Log]
        public virtual void Uninstall()
        {
            // Unlike Install, this ignores RunChainLoader and always asks the manager to
            // unconfigure.
            _chainLoadManager.Unconfigure(_configurationManager.DestinationPathCalculated, _configurationManager.UserInitToReplaceFileNameAndPath);
        }
    }
}
