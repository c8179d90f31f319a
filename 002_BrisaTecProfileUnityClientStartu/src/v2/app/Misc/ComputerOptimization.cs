/*
 * Sets three machine policy registry values to 1 on install and puts them back on uninstall.
 * Before overwriting a value, SetValueAndLog saves its original data under the product's HKLM key,
 * using the same value name. ReverseValue later restores the value from that copy and deletes the
 * copy. That key is shared state between the two methods. Because backups are stored by value name
 * alone, each value name handled here must be distinct.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class ComputerOptimization : IComputerOptimization
    {
        internal const string WinlogonRegistryKeyName = "HKEY_LOCAL_MACHINE\\Software\\Policies\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";

        internal const string SyncForegroundPolicyRegistryValueName = "SyncForegroundPolicy";

        internal const string SystemRegistryKeyName = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System";

        internal const string DelayedDesktopSwitchTimeoutRegistryValueName = "DelayedDesktopSwitchTimeout";

        internal const string EnableLinkedConnectionsRegistryValueName = "EnableLinkedConnections";

        /// <summary>
        /// Holds the backup copies that SetValueAndLog writes and ReverseValue reads.
        /// </summary>
        internal const string LocalMachineProfileUnityRegistryKeyName = "HKEY_LOCAL_MACHINE\\Software\\Renvetor Labs\\ProfileUnity";

        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;
        private readonly IConfigurationManager _configurationManager;

        public ComputerOptimization(IRegistryManager registryManager, IConfigurationManager configurationManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _configurationManager = configurationManager;
            _logManager = logManager;
        }

        [Log]
        public virtual void Install()
        {
            SetValueAndLog(WinlogonRegistryKeyName, SyncForegroundPolicyRegistryValueName, 1, RegistryValueKind.DWord);
                
            // When this flag is set, DelayedDesktopSwitchTimeout is left untouched on install,
            // though Uninstall still processes it.
            if (!_configurationManager.DisableSplash_DontHandleDelayedDesktopSwitchTimeout)
            {
                SetValueAndLog(SystemRegistryKeyName, DelayedDesktopSwitchTimeoutRegistryValueName, 1, RegistryValueKind.DWord);
            }

            SetValueAndLog(SystemRegistryKeyName, EnableLinkedConnectionsRegistryValueName, 1, RegistryValueKind.DWord);
        }

        [Log]
        public virtual void Uninstall()
        {
            // Each value is reversed whether or not Install wrote it; ReverseValue decides what
            // happens to a value that has no backup.
            ReverseValue(WinlogonRegistryKeyName, SyncForegroundPolicyRegistryValueName, RegistryValueKind.DWord);
            ReverseValue(SystemRegistryKeyName, DelayedDesktopSwitchTimeoutRegistryValueName, RegistryValueKind.DWord);
            ReverseValue(SystemRegistryKeyName, EnableLinkedConnectionsRegistryValueName, RegistryValueKind.DWord);
        }

        [Log(EntryOnly = true)]
        protected virtual void SetValueAndLog(string keyName, string keyValue, object newValue, RegistryValueKind valueKind)
        {
            string initialValue = _registryManager.GetValue(keyName, keyValue);
            string previousValue = _registryManager.GetValue(LocalMachineProfileUnityRegistryKeyName, keyValue);

            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog keyName: " + keyName);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog keyValue: " + keyValue);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog initialValue: " + initialValue);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog newValue: " + newValue);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog valueKind: " + valueKind);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog previousValue: " + previousValue);

            // A backup is taken only if none exists yet and the original is non-blank. This keeps
            // a second Install from replacing the saved original with the 1 the first Install
            // wrote. For example, SyncForegroundPolicy at 0 gets backup "0" and then becomes 1. If
            // it was absent, nothing is backed up and it simply becomes 1.
            if ((previousValue == null) && !string.IsNullOrEmpty(initialValue) && !string.IsNullOrEmpty(initialValue.Trim()))
            {
                _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog backing up initial value");

                _registryManager.SetValue(LocalMachineProfileUnityRegistryKeyName, keyValue, initialValue, valueKind);
            }

            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog setting new value");

            _registryManager.SetValue(keyName, keyValue, newValue, valueKind);
        }

        [Log(EntryOnly = true)]
        protected virtual void ReverseValue(string keyName, string keyValue, RegistryValueKind valueKind)
        {
            string valueToRestore = _registryManager.GetValue(LocalMachineProfileUnityRegistryKeyName, keyValue);
            string currentValue = _registryManager.GetValue(keyName, keyValue) ?? "";

            // There are three cases. With a backup, the original is written back and the backup
            // deleted, so a saved 0 returns to 0. Without a backup, a current value of 1 is
            // deleted, which returns an originally absent value to absent. Any other current value
            // is left alone. A DelayedDesktopSwitchTimeout of 1 with no backup is deleted even
            // when Install skipped it.
            if (valueToRestore != null)
            {
                _logManager.WriteDebug("ComputerOptimizer.ReverseValue keyName: " + keyName);
                _logManager.WriteDebug("ComputerOptimizer.ReverseValue keyValue: " + keyValue);
                _logManager.WriteDebug("ComputerOptimizer.ReverseValue currentValue: " + currentValue);
                _logManager.WriteDebug("ComputerOptimizer.ReverseValue valueToRestore: " + valueToRestore);

                _registryManager.SetValue(keyName, keyValue, valueToRestore, valueKind);
                _registryManager.DeleteValue(LocalMachineProfileUnityRegistryKeyName, keyValue);
            }
            else if (currentValue.Trim() == "1")
            {
                _logManager.WriteDebug("ComputerOptimizer.ReverseValue removing value without backup: " + keyValue);

                _registryManager.DeleteValue(keyName, keyValue);
            }
        }
    }
}
