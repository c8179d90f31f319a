using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    /// <summary>Creates a differencing (child) disk with lw_child_vhd.exe, the 64-bit build on a 64-bit OS.</summary>
    public class LwChildVhdExeCommand : ILwChildVhdExeCommand
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;

        public LwChildVhdExeCommand(IAppPaths appPaths, ICommandLineManager commandLineManager, IComputerInfo computerInfo, ILogManager logManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _computerInfo = computerInfo;
            _logManager = logManager;
        }

        [Log(Args = true)]
        public virtual void CreateChild(string parentVhdFileNameAndPath, string childVhdFileNameAndPath)
        {
            // The build is chosen by the OS's bitness, not by this process's.
            var exe = _computerInfo.Is64BitOperatingSystem ? _appPaths.LwChildVhd64Exe : _appPaths.LwChildVhdExe;
            // Both paths are quoted so that each stays one argument even with spaces. Unlike the
            // other tools here, no /log switch is passed.
            var args = $"\"{parentVhdFileNameAndPath}\" \"{childVhdFileNameAndPath}\"";
            var exitCode = _commandLineManager.Run(new Command(exe, args));
            if (exitCode != 0)
                throw new Exception($"{exe} {args} failed with exit code {exitCode}");
        }
    }
}
