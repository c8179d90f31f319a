/*
 * Strips stored product settings from the registry, keeping only a listed set of value names. Run
 * first visits the product key under HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER, each in its plain
 * and Wow6432Node forms. It then visits the same two paths under every subkey of HKEY_USERS. At
 * each key it deletes every subkey tree and every value whose name is not in the matching list.
 * Machine keys use the first list; all user keys use the second.
 */
using System;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class RegistryCleanup : IRegistryCleanup
    {
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public RegistryCleanup(IRegistryManager registryManager, ILogManager logManager)
        {
            _registryManager = registryManager;
            _logManager = logManager;
        }

        #region IRegistryCleanup implementation

        [Log]
        public virtual void Run()
        {
            // These are the machine value names that survive. TryDeleteUnlistedValueNames deletes
            // every other value at the machine keys, as the log lines below state.
            var keysToDeleteMachine = new[]
            {
                "Auto_Install_DotNet",
                "INIPath",
                "UserINIPath",
                "TmpPath",
                "ClientServiceExeCredsPath",
                "ProfileDiskConfigNodesXmlPath",
                "PdUseServiceCredentials",
                "AmazonS3Credentials",
                "AzureStorageCredentials",
                "GoogleStorageCredentials",
                "SecondaryPaths",
                "MqConnectionString"
            };
            // These are the user value names that survive at HKEY_CURRENT_USER and at every
            // HKEY_USERS path. For example, INIPath and Enabled are kept there, while TmpPath is
            // kept at machine keys but deleted at user keys.
            var keysToDeleteUser = new[]
            {
                "Enabled",
                "INIPath",
                "Silent",
                "LRTSDisabled",
                "AmazonS3Credentials",
                "AzureStorageCredentials",
                "GoogleStorageCredentials",
                "SecondaryPaths"
            };
            var lmsw = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity";
            var lms6 = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileUnity";
            var cussw = @"HKEY_CURRENT_USER\SOFTWARE\Renvetor Labs\ProfileUnity";
            var cus6 = @"HKEY_CURRENT_USER\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileUnity";
            // Deletes each subkey's whole tree but leaves the key itself. Any exception, such as
            // one for a missing key, silently ends the work for this key, so subkeys after a
            // failing one are not tried.
            void TryDeleteSubKeys(string key)
            {
                try
                {
                    _logManager.WriteDebug("   checking for subkeys to delete from " + key);
                    var subKeys = _registryManager.GetSubKeys(key);
                    if (subKeys == null || subKeys.Length == 0)
                    {
                        _logManager.WriteDebug("      no subKeys found");
                        return;
                    }
                    foreach (var subKey in subKeys)
                    {
                        _logManager.WriteDebug("      deleting subKey " + key + @"\" + subKey);
                        _registryManager.DeleteSubKeyTree(key + @"\" + subKey);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Matches names exactly against the keep list. As with subkeys, an exception silently
            // stops the pass over this key.
            void TryDeleteUnlistedValueNames(string key, string[] dontDeleteThese)
            {
                try
                {
                    _logManager.WriteDebug("   checking for valuesnames to delete from " + key);
                    var valueNames = _registryManager.GetValueNames(key);
                    if (valueNames == null || valueNames.Length == 0)
                    {
                        _logManager.WriteDebug("      no valuenames found");
                        return;
                    }
                    foreach (var valueName in valueNames)
                    {
                        if (!dontDeleteThese.Contains(valueName))
                        {
                            _logManager.WriteDebug("      deleting valueName " + key + @"|" + valueName);
                            _registryManager.DeleteValue(key, valueName);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            _logManager.WriteDebug("   the following machine valueNames will not be deleted:");
            foreach (var keyName in keysToDeleteMachine)
            {
                _logManager.WriteDebug("     " + keyName);
            }
            _logManager.WriteDebug("   the following user valueNames will not be deleted:");
            foreach (var keyName in keysToDeleteUser)
            {
                _logManager.WriteDebug("     " + keyName);
            }
            // At each key, subkeys are removed before values, and the four fixed keys are handled
            // before the per-user ones.
            TryDeleteSubKeys(lmsw);
            TryDeleteUnlistedValueNames(lmsw, keysToDeleteMachine);
            TryDeleteSubKeys(lms6);
            TryDeleteUnlistedValueNames(lms6, keysToDeleteMachine);
            TryDeleteSubKeys(cussw);
            TryDeleteUnlistedValueNames(cussw, keysToDeleteUser);
            TryDeleteSubKeys(cus6);
            TryDeleteUnlistedValueNames(cus6, keysToDeleteUser);
            // This call sits outside the local functions' error handling, so an exception here
            // reaches the caller. A null result skips the per-user pass. Each subkey name, for
            // example .DEFAULT, is placed after HKEY_USERS\ and followed by the same relative
            // product paths.
            var userKeys = _registryManager.GetSubKeys(@"HKEY_USERS\");
            if (userKeys != null)
            {
                foreach (var userKey in userKeys)
                {
                    var userLmsw = @"HKEY_USERS\" + userKey + @"\SOFTWARE\Renvetor Labs\ProfileUnity";
                    var userLms6 = @"HKEY_USERS\" + userKey + @"\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileUnity";
                    TryDeleteSubKeys(userLmsw);
                    TryDeleteUnlistedValueNames(userLmsw, keysToDeleteUser);
                    TryDeleteSubKeys(userLms6);
                    TryDeleteUnlistedValueNames(userLms6, keysToDeleteUser);
                }
            }
        }
        #endregion
    }
}
