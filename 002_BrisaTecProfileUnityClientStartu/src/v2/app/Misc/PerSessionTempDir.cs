/*
 * Writes the Terminal Services policy value PerSessionTempDir as DWORD 0 under HKEY_LOCAL_MACHINE
 * on machines where the Remote Desktop Services role is installed. On other machines it does
 * nothing. No exception is caught, so a failed registry write reaches the caller.
 */
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class PerSessionTempDir : IPerSessionTempDir
    {
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public PerSessionTempDir(IComputerInfo computerInfo, ILogManager logManager,
            IRegistryManager registryManager)
        {
            _computerInfo = computerInfo;
            _registryManager = registryManager;
            _logManager = logManager;
        }

        [LogAttribute]
        public virtual void Run()
        {
            var installed =
                _computerInfo.IsRemoteDesktopServicesRoleInstalled;

            // checks for multi-user environment

            _logManager.WriteDebug($"rdsh : {installed}");

            if (!installed)
            {
                _logManager.WriteDebug("rdsh is false, done");
                return;
            }

            var key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Windows NT\Terminal Services";

            const string valueName = "PerSessionTempDir";

            // The value is written on every run that gets this far, overwriting any existing
            // setting, including a policy value of 1.
            const int value = 0;

            _logManager.WriteDebug($"setting {key} | {valueName} | {value}");

            // set PerSessionTempDir to 0

            _registryManager.SetValue(
                key, 
                valueName, 
                value,
                valueKind: RegistryValueKind.DWord, 
                registryView: RegistryView.Default);
        }
    }
}
