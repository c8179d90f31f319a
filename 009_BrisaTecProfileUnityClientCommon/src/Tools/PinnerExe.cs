using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    /// <summary>
    /// Runs pinner.exe for one target, then waits so the shell can finish before the next pin.
    /// </summary>
    public class PinnerExe : IPinnerExe
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;

        public PinnerExe(IAppPaths appPaths, ICommandLineManager commandLineManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
        }

        [Log(Args = true)]
        public virtual void Pin(string target, bool pin, PinLocation location, bool isTargetAum, int waitInMs)
        {
            _commandLineManager.RunAndLogOutput(_appPaths.PinnerExe,
                $"{(pin ? "/pin" : "/unpin")} /{location.ToString().ToLowerInvariant()}{(isTargetAum ? " /aumid" : "")} \"{target}\"");
            if (waitInMs > 0)
            {
                Thread.Sleep(waitInMs);
            }
        }
    }
}
