/*
 * Removes or restores the DelayedDesktopSwitchTimeout value under the machine-wide Policies\System
 * registry key. Remove deletes the value and Restore writes it back as the DWORD 1. Each goes
 * through a helper that first reads the current value, then logs the key, the value name, the
 * prior value and any new value, and only then writes through the injected registry manager. The
 * prior value is used only for the debug log. Both helpers use the default registry view.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    internal class DelayedDesktopSwitchTimeout : IDelayedDesktopSwitchTimeout
    {
        #region Fields

        private readonly ILogManager _logManager;

        private readonly Framework.Ms.Win32.Registry.IRegistryManager _registryManager;

        #endregion Fields

        #region Constructors

        public DelayedDesktopSwitchTimeout(ILogManager logManager, Framework.Ms.Win32.Registry.IRegistryManager registryManager)
        {
            _logManager = logManager;
            _registryManager = registryManager;
        }

        #endregion Constructors

        #region Methods

        [Log]
        public virtual void Remove()
        {
            // Deletes the value rather than setting it to zero, so afterwards the policy is simply
            // absent.
            DeleteValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "DelayedDesktopSwitchTimeout");
        }

        [Log]
        public virtual void Restore()
        {
            // Writes the fixed value 1 as a DWORD. It is not the value that Remove logged as the
            // initial one.
            SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "DelayedDesktopSwitchTimeout", 1, RegistryValueKind.DWord);
        }

        [Log]
        protected virtual void DeleteValue(string keyName, string keyValueName)
        {
            // Read before the delete so the log shows what was removed. It may be null if the
            // value was already absent.
            var initialValue = _registryManager.GetValue(keyName, keyValueName, RegistryView.Default);

            _logManager.WriteDebug("DelayedDesktopSwitchTimeout.DeleteValue keyName :      " + keyName);
            _logManager.WriteDebug("DelayedDesktopSwitchTimeout.DeleteValue keyValueName : " + keyValueName);
            _logManager.WriteDebug("DelayedDesktopSwitchTimeout.DeleteValue initialValue : " + initialValue + " ");

            _registryManager.DeleteValue(keyName, keyValueName, RegistryView.Default);
        }

        [Log]
        protected virtual void SetValue(string keyName, string keyValueName, object newValue, RegistryValueKind valueKind)
        {
            // The prior value only appears in the debug output. The write below happens whatever
            // that value is.
            var initialValue = _registryManager.GetValue(keyName, keyValueName, RegistryView.Default);

            _logManager.WriteDebug("DelayedDesktopSwitchTimeout.SetValueAndLog keyName :      " + keyName);
            _logManager.WriteDebug("DelayedDesktopSwitchTimeout.SetValueAndLog keyValueName : " + keyValueName);
            _logManager.WriteDebug("DelayedDesktopSwitchTimeout.SetValueAndLog initialValue : " + initialValue + " ");
            _logManager.WriteDebug($"DelayedDesktopSwitchTimeout.SetValueAndLog newValue :     {newValue}");
            _logManager.WriteDebug($"DelayedDesktopSwitchTimeout.SetValueAndLog valueKind :    {valueKind}");

            _registryManager.SetValue(keyName, keyValueName, newValue, valueKind, Microsoft.Win32.RegistryView.Default);
        }

        #endregion Methods
    }
}
