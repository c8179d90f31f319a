/*
 * Sets two registry values from settings manager flags through the registry manager: a per-user
 * policy value and a machine-wide ArMuteTray value. Run applies the logoff-script step first and
 * the tray-notification step second. Each step does its registry work inside a try that logs any
 * exception as a warning, so a registry error in the first step does not stop the second.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Module.FlexAppOnes;
using BrisaTec.ProfileUnity.Client.Properties;
using Microsoft.Win32;
using System;

namespace BrisaTec.ProfileUnity.Client.MiscWork
{
    internal class AddMiscToRegistry : IAddMiscToRegistry
    {
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;
        private readonly ISettingsManager _settingsManager;

        public AddMiscToRegistry(IRegistryManager registryManager, ILogManager logManager, ISettingsManager settingsManager)
        {
            _registryManager = registryManager;
            _logManager = logManager;
            _settingsManager = settingsManager;
        }

        [Log]
        public virtual void Run()
        {
            HideLogoffScripts();
            HideAppRestrictNotify();
        }

        [Log]
        public virtual void HideLogoffScripts()
        {
            // The HKEY_CURRENT_USER policy value is written only when InitialLogon is true. On any
            // other logon the method logs and returns without touching the registry.
            if(!_settingsManager.InitialLogon)
            {
                _logManager.WriteDebug("will not set HideLogoffScripts, InitialLogon == true");
                return;
            }
            try
            {
                _logManager.WriteDebug("setting HideLogoffScripts to 1");
                // The value written is 1, as the log line above says.
                _registryManager.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Policies\System", "HideLogoffScripts", 1, RegistryValueKind.DWord, RegistryView.Default);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("unable to set HideLogoffScripts. '" + e.GetType().Name + "' '" + e.Message + "'");
            }
        }

        [Log]
        protected virtual void HideAppRestrictNotify()
        {
            try
            {
                _logManager.WriteDebug("HideAppRestrictNotify : " + Settings.Default.HideAppRestrictNotify);

                // When the flag is on, ArMuteTray is set to DWORD 1 under HKEY_LOCAL_MACHINE. When
                // it is off, the value is removed only if it currently reads as "1", which is the
                // value the other branch writes.
                if(_settingsManager.HideAppRestrictNotify)
                {
                    _logManager.WriteDebug("setting ArMuteTray to 1");
                    _registryManager.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "ArMuteTray", 1, RegistryValueKind.DWord, RegistryView.Default);
                }
                else
                {
                    // HasValue is checked first, so GetValue and DeleteValue are never called for
                    // an absent value; the missing case is only logged.
                    if(_registryManager.HasValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "ArMuteTray", RegistryView.Default))
                    {
                        var value = _registryManager.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "ArMuteTray", RegistryView.Default);
                        // The comparison is against the string "1", so any other existing value is
                        // left in place and only logged.
                        if(value == "1")
                        {
                            _logManager.WriteDebug("deleting 'ArMuteTray' (exists and is set to 1)");
                            _registryManager.DeleteValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity", "ArMuteTray", RegistryView.Default);
                        }
                        else
                        {
                            _logManager.WriteDebug("'ArMuteTray' exists but is not set to 1 (current value: '" + value + "'), will not delete");
                        }
                    }
                    else
                    {
                        _logManager.WriteDebug("'ArMuteTray' does not exist, nothing to do");
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("unable to set/delete ArMuteTray. '" + e.GetType().Name + "' '" + e.Message + "'");
            }
        }
    }
}
