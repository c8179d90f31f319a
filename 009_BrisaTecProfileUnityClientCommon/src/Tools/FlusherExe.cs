using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Common.Tools
{
    /// <summary>
    /// Runs the flusher tool so a disk or a user's hive is written out before it is detached.
    /// </summary>
    public class FlusherExe : IFlusherExe
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;

        public FlusherExe(IAppPaths appPaths, ICommandLineManager commandLineManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
        }

        private string Exe => Path.Combine(_appPaths.ProfileUnityToolsPath, "flusher.exe");

        [Log(Args = true)]
        public virtual void FlushMountPoint(string vhdMountPath)
        {
            _commandLineManager.RunAndLogOutput(Exe, "/mount \"" + vhdMountPath + "\"");
        }

        [Log(Args = true)]
        public virtual void FlushUserRegistry(string sid)
        {
            _commandLineManager.RunAndLogOutput(Exe, "/registry \"" + sid + "\"");
        }
    }
}
