/*
 * Publishes a script's progress as string values under a registry key in the current user hive,
 * where a progress display can read them. InitializeDisplay writes the message and module count,
 * resets Progress to "0" and sets Init to "1". UpdateDisplay writes the current module name and
 * sets Init to "5", and UpdateProgress increments Progress. Each method rebuilds the key from the
 * settings' ScriptName, so all three write to the same key only while ScriptName stays unchanged.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client
{
    /// <summary>
    /// Monitor progress and publish it in the registry for the progress display.
    /// </summary>
    internal class ProgressMonitor : IProgressMonitor
    {
        #region Fields


        /// <summary>
        /// Current-user root; each script gets its own subkey beneath it.
        /// </summary>
        private const string RegKeyRoot = @"HKEY_CURRENT_USER\Software\Liquidware Labs\ProfileUnity";

        private readonly IGuidProvider _guidProvider;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;
        private readonly ISettingsManager _settingsManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the ProgressMonitor class.
        /// </summary>
        public ProgressMonitor(IRegistryManager registryManager, IGuidProvider guidProvider, ISettingsManager settingsManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _guidProvider = guidProvider;
            _settingsManager = settingsManager;
            _logManager = logManager;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initialize the display.
        /// </summary>
        /// <param name="message">Contains the message to display.</param>
        /// <param name="count">Count of modules.</param>
        public void InitializeDisplay(string message, int count)
        {
            // A null or empty ScriptName falls back to "script1", so an empty name gives the
            // subkey RegKeyRoot\script1.
            var scriptName = string.IsNullOrEmpty(_settingsManager.ScriptName)
                ? "script1"
                : _settingsManager.ScriptName;
            var keyName = RegKeyRoot + @"\" + scriptName;

            _registryManager.SetValue(keyName, "Execute", message, RegistryValueKind.String, RegistryView.Default);
            _registryManager.SetValue(keyName, "KixVer", "KiXtart 4.61", RegistryValueKind.String, RegistryView.Default);
            _registryManager.SetValue(keyName, "Modules", count, RegistryValueKind.String, RegistryView.Default);
            // UpdateProgress counts up from whatever Progress holds, so this reset is what starts
            // each run's count at zero.
            _registryManager.SetValue(keyName, "Progress", "0", RegistryValueKind.String, RegistryView.Default);
            _registryManager.SetValue(keyName, "Init", "1", RegistryValueKind.String, RegistryView.Default);
        }

        /// <summary>
        /// Update the module display.
        /// </summary>
        /// <param name="message">Contains the message to display.</param>
        public void UpdateDisplay(string message)
        {
            var scriptName = string.IsNullOrEmpty(_settingsManager.ScriptName)
                ? "script1"
                : _settingsManager.ScriptName;
            var keyName = RegKeyRoot + @"\" + scriptName;

            _registryManager.SetValue(keyName, "Module", message, RegistryValueKind.String, RegistryView.Default);
            _registryManager.SetValue(keyName, "Init", "5", RegistryValueKind.String, RegistryView.Default);
        }

        /// <summary>
        /// Update the progress count.
        /// </summary>
        public void UpdateProgress()
        {
            var scriptName = string.IsNullOrEmpty(_settingsManager.ScriptName)
                ? "script1"
                : _settingsManager.ScriptName;
            var keyName = RegKeyRoot + @"\" + scriptName;

            // A missing or non-numeric Progress is treated as 0, so the first increment writes 1;
            // a stored "3" becomes 4.
            if (!int.TryParse(_registryManager.GetValue(keyName, "Progress", RegistryView.Default), out var progress))
                progress = 0;
            var newProgress = progress + 1;
            // This is a read-then-write with no locking, so two callers updating at the same
            // moment could both write the same count.
            _registryManager.SetValue(keyName, "Progress", newProgress, RegistryValueKind.String, RegistryView.Default);
        }

        #endregion
    }
}
