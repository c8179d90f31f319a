using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Framework.Common
{
    /// <summary>Runs the product's cim.exe to mount and unmount a CIM image under its volume guid.</summary>
    public class CimExeCommand : ICimExeCommand
    {
        private readonly IAppPaths _appPaths;
        private readonly ICommandLineManager _commandLineManager;
        private readonly ILogManager _logManager;

        public CimExeCommand(IAppPaths appPaths, ICommandLineManager commandLineManager, ILogManager logManager)
        {
            _appPaths = appPaths;
            _commandLineManager = commandLineManager;
            _logManager = logManager;
        }

        [Log(Args = true)]
        public virtual void Mount(string cimPath, string guid, string mountPath)
        {
            Run($"/mount /path \"{cimPath}\" /guid {guid} /mountpath \"{mountPath}\"");
        }

        [Log(Args = true)]
        public virtual void Unmount(string cimPath, string guid)
        {
            Run($"/unmount /path \"{cimPath}\" /guid {guid}");
        }

        private void Run(string args)
        {
            // Every run appends /log with the log manager's directory, so cim.exe writes its log
            // beside the framework's logs.
            var exitCode = _commandLineManager.Run(new Command(_appPaths.CimExe, args + $" /log \"{_logManager.LogDirectory}\""));
            // A non-zero exit code throws. The message shows the arguments without the /log part.
            if (exitCode != 0)
                throw new Exception($"{_appPaths.CimExe} {args} failed with exit code {exitCode}");
        }
    }
}
