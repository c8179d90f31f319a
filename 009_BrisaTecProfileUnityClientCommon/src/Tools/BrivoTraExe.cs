using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    /// <summary>
    /// Runs the logon notifier with its --user, --sid and --logoff switches.
    /// </summary>
    public class BrivoTraExe : IBrivoTraExe
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;

        public BrivoTraExe(IAppPaths appPaths, ICommandLineManager commandLineManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
        }

        [Log(Args = true)]
        public virtual void Run(string user, string sid, bool logoff)
        {
            // User and SID are quoted so that values with spaces stay one argument. For example,
            // user "a b", sid "S-1" and logoff true give --user "a b" --sid "S-1" --logoff.
            _commandLineManager.RunAndLogOutput(_appPaths.BrivoTraExe, $"--user \"{user}\" --sid \"{sid}\"" + (logoff ? " --logoff" : ""));
        }
    }
}
