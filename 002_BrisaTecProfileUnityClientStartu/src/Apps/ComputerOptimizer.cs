/*
 * Sets three machine-wide policy values to DWORD 1 and puts back what was there before when it is
 * reversed. Deploy saves each original non-blank value under the product's own registry key before
 * overwriting it, and only the first time. ReverseDeploy writes back a saved value and then
 * deletes the saved copy. If nothing was saved, it removes the value, but only when the value is
 * still 1. Originals are kept under their value names alone, so the value names used must stay
 * distinct.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.Apps
{
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
    using Microsoft.Win32;
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Refactor later.")]
    internal class ComputerOptimizer : IComputerOptimizer
    {
        #region Constants and Fields

        internal const string WinlogonRegistryKeyName = @"HKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows NT\CurrentVersion\Winlogon";

        internal const string SyncForegroundPolicyRegistryValueName = "SyncForegroundPolicy";
        
        internal const string SystemRegistryKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        internal const string DelayedDesktopSwitchTimeoutRegistryValueName = "DelayedDesktopSwitchTimeout";

        internal const string EnableLinkedConnectionsRegistryValueName = "EnableLinkedConnections";

        /// <summary>
        /// Backup store. Each original is saved here under its own value name, and the key it came
        /// from is not recorded. The three names used here are all different, so they do not clash.
        /// </summary>
        internal const string LocalMachineProfileUnityRegistryKeyName = @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity";

        private readonly ILogManager _logManager;

        private readonly IRegistryManager _registryManager;

        #endregion

        #region Constructors and Destructors

        public ComputerOptimizer(IRegistryManager registryManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _logManager = logManager;
        }

        #endregion

        #region Implemented Interfaces

        #region IComputerOptimizer

        [Log]
        public virtual void Deploy()
        {
            SetValueAndLog(WinlogonRegistryKeyName, SyncForegroundPolicyRegistryValueName, 1,
                RegistryValueKind.DWord);
            SetValueAndLog(SystemRegistryKeyName, DelayedDesktopSwitchTimeoutRegistryValueName, 1,
                RegistryValueKind.DWord);
            SetValueAndLog(SystemRegistryKeyName, EnableLinkedConnectionsRegistryValueName, 1, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Values that have a saved backup are restored. A value that was missing or blank before
        /// Deploy, and so has no backup, is removed when it is still 1.
        /// </summary>
        [Log]
        public virtual void ReverseDeploy()
        {
            ReverseValue(WinlogonRegistryKeyName, SyncForegroundPolicyRegistryValueName, RegistryValueKind.DWord);
            ReverseValue(SystemRegistryKeyName, DelayedDesktopSwitchTimeoutRegistryValueName, RegistryValueKind.DWord);
            ReverseValue(SystemRegistryKeyName, EnableLinkedConnectionsRegistryValueName, RegistryValueKind.DWord);
        }

        #endregion

        #endregion

        #region Methods

        [Log(EntryOnly = true)]
        protected virtual void SetValueAndLog(string keyName, string keyValue, object newValue,
            RegistryValueKind valueKind)
        {
            // Both reads return strings. A null result means the value or its backup does not
            // exist.
            var initialValue = _registryManager.GetValue(keyName, keyValue);
            var previousValue = _registryManager.GetValue(LocalMachineProfileUnityRegistryKeyName, keyValue);

            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog keyName: " + keyName);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog keyValue: " + keyValue);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog initialValue: " + initialValue);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog newValue: " + newValue);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog valueKind: " + valueKind);
            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog previousValue: " + previousValue);

            // A backup is taken only when none exists yet and the original is not blank. Repeated
            // deploys therefore keep the first original rather than the 1 written here. For
            // example, an original of "0" is saved on the first Deploy, and the second Deploy sees
            // the backup "0" and skips this step.
            if (previousValue == null && !string.IsNullOrEmpty(initialValue) && !string.IsNullOrEmpty(initialValue.Trim()))
            {
                _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog backing up initial value");
                _registryManager.SetValue(LocalMachineProfileUnityRegistryKeyName, keyValue, initialValue,
                    valueKind);
            }

            _logManager.WriteDebug("ComputerOptimizer.SetValueAndLog setting new value");
            // The new value is written whether or not a backup was taken.
            _registryManager.SetValue(keyName, keyValue, newValue, valueKind);
        }
        
        [Log(EntryOnly = true)]
        protected virtual void ReverseValue(string keyName, string keyValue, RegistryValueKind valueKind)
        {
            var valueToRestore = _registryManager.GetValue(LocalMachineProfileUnityRegistryKeyName, keyValue);
            // Defaults to an empty string so that the Trim call below cannot throw when the value
            // is missing.
            var currentValue = _registryManager.GetValue(keyName, keyValue) ?? "";

            // The backup is deleted after it is restored, so a later Deploy takes a fresh backup
            // of whatever is there then.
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

        #endregion
    }
}
