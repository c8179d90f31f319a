/*
 * Writes standalone-mode settings from configuration into the product's HKEY_LOCAL_MACHINE key.
 * Each setting goes once under the plain SOFTWARE path and once under Wow6432Node, so both
 * registry views see the same data. Each Standalone_ property is copied as a string value only
 * when it is neither null nor empty; an unset property leaves the existing value alone. Logging
 * and configuration come from the caller, while registry access uses a RegistryManager built here.
 */
using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.Misc
{
    internal class StandAloneRegSettings : IStandAloneRegSettings
    {
        private readonly ILogManager _logManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly IRegistryManager _registryManager;

        public StandAloneRegSettings(ILogManager logManager, IConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager;
            _logManager = logManager;
            // Built directly, so this class always writes through the concrete RegistryManager
            // rather than one supplied by the caller.
            _registryManager = new RegistryManager();
        }

        [Log]
        public virtual void Install()
        {
            try
            {
                // localmachinekeyx32 is the plain SOFTWARE path and localmachinekeyx64 the
                // Wow6432Node path. Every setting below goes to both, plain path first.
                var localmachinekeyx32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity";
                var localmachinekeyx64 = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity";

                // The string is written as given, with no check of its content. For example, a
                // configured "1" becomes Enabled = "1" in both keys.
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_EnableProUClient))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"Enabled", _configurationManager.Standalone_EnableProUClient, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"Enabled", _configurationManager.Standalone_EnableProUClient, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_UserINIPath))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"UserINIPath", _configurationManager.Standalone_UserINIPath, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"UserINIPath", _configurationManager.Standalone_UserINIPath, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_INIPath))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"INIPath", _configurationManager.Standalone_INIPath, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"INIPath", _configurationManager.Standalone_INIPath, RegistryValueKind.String);
                }
                // Several registry names differ from the configuration names.
                // ClientServiceCredsPath is stored as ClientServiceExeCredsPath. The next blocks
                // store ClientSettingsPath as ProfileDiskConfigNodesXmlPath,
                // MountProUServiceAccount as PdUseServiceCredentials and MountProULocalAccount as
                // PdUseComputerPerms.
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_ClientServiceCredsPath))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"ClientServiceExeCredsPath", _configurationManager.Standalone_ClientServiceCredsPath, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"ClientServiceExeCredsPath", _configurationManager.Standalone_ClientServiceCredsPath, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_ClientSettingsPath))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"ProfileDiskConfigNodesXmlPath", _configurationManager.Standalone_ClientSettingsPath, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"ProfileDiskConfigNodesXmlPath", _configurationManager.Standalone_ClientSettingsPath, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_MountProUServiceAccount))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"PdUseServiceCredentials", _configurationManager.Standalone_MountProUServiceAccount, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"PdUseServiceCredentials", _configurationManager.Standalone_MountProUServiceAccount, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_MountProULocalAccount))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"PdUseComputerPerms", _configurationManager.Standalone_MountProULocalAccount, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"PdUseComputerPerms", _configurationManager.Standalone_MountProULocalAccount, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_AmazonS3StorageCreds))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"AmazonS3Credentials", _configurationManager.Standalone_AmazonS3StorageCreds, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"AmazonS3Credentials", _configurationManager.Standalone_AmazonS3StorageCreds, RegistryValueKind.String);
                }
                // The primary Azure credentials go to AzureStorageCredentials and the secondary
                // ones to SecondaryAzureStorageCredentials, two separate values.
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_PrimaryAzureStorageCreds))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"AzureStorageCredentials", _configurationManager.Standalone_PrimaryAzureStorageCreds, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"AzureStorageCredentials", _configurationManager.Standalone_PrimaryAzureStorageCreds, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_SecondaryAzureStorageCreds))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"SecondaryAzureStorageCredentials", _configurationManager.Standalone_SecondaryAzureStorageCreds, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"SecondaryAzureStorageCredentials", _configurationManager.Standalone_SecondaryAzureStorageCreds, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_GoogleStorageCreds))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"GoogleStorageCredentials", _configurationManager.Standalone_GoogleStorageCreds, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"GoogleStorageCredentials", _configurationManager.Standalone_GoogleStorageCreds, RegistryValueKind.String);
                }
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_SecondaryPaths))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"SecondaryPaths", _configurationManager.Standalone_SecondaryPaths, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"SecondaryPaths", _configurationManager.Standalone_SecondaryPaths, RegistryValueKind.String);
                }
                // RegistryCleanup.Run keeps only its listed machine value names. Enabled,
                // PdUseComputerPerms, SecondaryAzureStorageCredentials and
                // LicenseServerConnectionString, all written here, are not on that list, so a
                // later cleanup run deletes them from these keys.
                if (!string.IsNullOrEmpty(_configurationManager.Standalone_LicenseServerConnectionString))
                {
                    _registryManager.SetValue(localmachinekeyx32, @"LicenseServerConnectionString", _configurationManager.Standalone_LicenseServerConnectionString, RegistryValueKind.String);
                    _registryManager.SetValue(localmachinekeyx64, @"LicenseServerConnectionString", _configurationManager.Standalone_LicenseServerConnectionString, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                // One try covers every write, so the first exception stops the remaining settings
                // while those already written stay. For example, a failure writing INIPath leaves
                // Enabled and UserINIPath set in both keys but nothing after them. The exception's
                // type and message are logged and it is not rethrown.
                _logManager.WriteWarning("Exception Setting InstallStandaloneRegistryKeys values. Check the Permissions: '" + ex.GetType().Name + "' '" + ex.Message + "'");
            }
        }

        [Log]
        public virtual void Uninstall()
        {
        }
    }
}
