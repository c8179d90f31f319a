/*
 * Sets and removes one machine-wide Explorer policy value, EnableShellShortcutIconRemotePath,
 * through the injected registry manager. Install writes it as DWORD 1 and Uninstall deletes it.
 * Both catch every exception and log it as a warning, so a registry failure never stops the
 * caller's install or uninstall sequence.
 */
using System;
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class AddMiscToRegistry : IAddMiscToRegistry
    {
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public AddMiscToRegistry(
            IRegistryManager registryManager,
            ILogManager logManager)
        {
            _registryManager = registryManager;
            _logManager = logManager;
        }

        [LogAttribute]
        public virtual void Install()
        {
            try
            {
                // The key path and value name must stay identical to those in Uninstall, or
                // uninstall will delete a different value and leave this one behind.
                var key = @"HKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows\Explorer";

                const string valueName = "EnableShellShortcutIconRemotePath";

                const int value = 1;

                _logManager.WriteDebug($"setting {valueName} to {value}");
                
                _registryManager.SetValue(
                    key,
                    valueName,
                    value,
                    valueKind: RegistryValueKind.DWord,
                    registryView: RegistryView.Default);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning($"unable to set EnableShellShortcutIconRemotePath. '{e.GetType().Name}' '{e.Message}'");
            }
        }

        [LogAttribute]
        public virtual void Uninstall()
        {
            try
            {
                var key = @"HKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows\Explorer";

                const string valueName = "EnableShellShortcutIconRemotePath";

                _logManager.WriteDebug($"deleting {valueName}");

                // Deleting the value, rather than writing 0, leaves the policy unset instead of
                // explicitly turned off.
                _registryManager.DeleteValue(
                    key,
                    valueName: valueName,
                    registryView: RegistryView.Default);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning($"unable to delete EnableShellShortcutIconRemotePath. '{e.GetType().Name}' '{e.Message}'");
            }
        }
    }
}
