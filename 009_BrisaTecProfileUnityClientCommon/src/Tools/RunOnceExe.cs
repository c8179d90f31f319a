using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    /// <summary>
    /// Builds the RunOnce program's command line from its ArgFile and Elevate settings.
    /// </summary>
    public class RunOnceExe : IRunOnceExe
    {
        private readonly IAppPaths _appPaths;

        public RunOnceExe(IAppPaths appPaths)
        {
            _appPaths = appPaths;
        }

        [Log(Args = true)]
        public virtual void Build(string argFile, bool elevate, out string exe, out string args)
        {
            exe = _appPaths.BrisaTecProfileUnityClientRunOnceExe;
            args = "/ArgFile \"" + argFile + "\"" + (elevate ? " /Elevate" : "");
        }
    }
}
