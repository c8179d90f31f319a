/*
 * Checks the license-server connection strings the client can find and turns each one into a pass
 * or fail item of a single diagnostic result. ExecuteCheck wraps one result whose body gathers two
 * values, one from client settings and one from the registry, and hands that name-to-value map to
 * the looping overload, which tests each entry through Common.ParseConnectionStringResult. An
 * empty value becomes a passed "not found" item and a test that throws becomes a failed item, so
 * one bad string does not stop the rest. The registry getters read the native key first and fall
 * back to the Wow6432Node key, and the config-file getters turn any error into an empty string.
 */
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.FlexApp;
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Web;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.DomainHealth
{
    public class ConnectionStringTask : Task, ITask
    {
        private readonly IDiagnosticManager _diagnosticManager;
        private readonly IRegistryManager _registryManager;
        private readonly IFilesystemSearch _safeFilesystemSearch;
        private readonly IClientSettingsManager _clientSettingsManager;
        private readonly IMessageManagerClient _messageManagerClient;
        private readonly IAppPathSettings _appPathSettings;
        private readonly IAppPaths _appPaths;
        private readonly ILogManager _logManager;
        private readonly IProuNetClientService _prouNetClientService;
        private List<DomainController> _domainControllers;

        public ConnectionStringTask(IDiagnosticManager diagnosticManager,
            IRegistryManager registryManager, IFilesystemSearch safeFilesystemSearch,
            IClientSettingsManager clientSettingsManager,
            IMessageManagerClient messageManagerClient, IAppPathSettings appPathSettings,
            ILogManager logManager,
            IProuNetClientService prouNetClientService,
            IAppPaths appPaths)
            : base(Category.DomainHealth)
        {
            _diagnosticManager = diagnosticManager;
            _registryManager = registryManager;
            _safeFilesystemSearch = safeFilesystemSearch;
            _clientSettingsManager = clientSettingsManager;
            _messageManagerClient = messageManagerClient;
            _appPathSettings = appPathSettings;
            _appPaths = appPaths;
            _logManager = logManager;
            _prouNetClientService = prouNetClientService;
        }

        /// <summary>
        /// The class implements ITask directly, so calls through ITask reach this method. The new
        /// modifier hides an ExecuteCheck of the same signature inherited from Task.
        /// </summary>
        public new TaskGroup ExecuteCheck()
        {
            _logManager.WriteDebug("ExecuteCheck connectionStrings: TaskGroupBuilder " + GetType().Name);
            return TaskGroupBuilder(GetType().Name,
                () => { return TaskResultBuilder(DiagToolResources.ConnectionStringTasks, DiagToolResources.ConnectionStringTasksDes, ConnectionStringResults, true); });
        }

        /// <summary>
        /// Builds a two-entry map keyed by display resource names, holding the client-settings
        /// value and the registry value. Either value may be null or empty, and the overload below
        /// reports that as "not found" rather than as a failure.
        /// </summary>
        private void ConnectionStringResults(TaskResult taskResult)
        {
            var reg_licenseServerConnectionString = GetRegLicenseServerConnectionString();
            var clientSettings = GetClientSettings();
            var connectionStrings =
                   new Dictionary<string, string>
                   {
                        { DiagToolResources.LicensingConnectionString, clientSettings.LicenseServerConnectionString},
                        { DiagToolResources.LicensingConnectionStringRegistry, reg_licenseServerConnectionString},
                   };
            ConnectionStringResults(taskResult, "Connection Strings and Connections Results", connectionStrings);
        }

        /// <summary>
        /// Adds exactly one TaskItem per map entry, in the map's enumeration order. A null or empty
        /// value gives a passed "No connection string found" item, and a present value gives
        /// whatever ParseConnectionStringResult returns. If that call throws, the item is failed
        /// and carries the exception type and message. For example, a blank settings value plus a
        /// registry value whose test throws gives one passed item and one failed item.
        /// </summary>
        private void ConnectionStringResults(TaskResult taskResult, string taskItemName, IDictionary<string, string> connectionStrings)
        {
            _logManager.WriteDebug(string.Format("ConnectionStringResults: {0} count: {1}", taskItemName, connectionStrings.Count));
            foreach (var connectionString in connectionStrings)
            {
                if (string.IsNullOrEmpty(connectionString.Value))
                {
                    taskResult.Results.Add(new TaskItem { Name = connectionString.Key, Passed = true, Value = "No connection string found for " + connectionString.Key });
                    continue;
                }

                try
                {
                    taskResult.Results.Add(Common.ParseConnectionStringResult(connectionString.Key, connectionString.Value, _messageManagerClient, _logManager, _registryManager, _prouNetClientService, _appPaths));
                    continue;
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug("ConnectionStringResults: " + connectionString.Key + " failed: " + ex.GetType().Name + " " + ex.Message);
                    taskResult.Results.Add(new TaskItem { Name = connectionString.Key, Passed = false, Value = "Connection string test failed for " + connectionString.Key + ": " + ex.GetType().Name + " " + ex.Message });
                    continue;
                }

            }
        }
        /// <summary>
        /// Reads the MQ value under the native key and, only if that read returns null, under the
        /// Wow6432Node key. The first non-null value is converted to a string, and null comes back
        /// when neither key holds the value.
        /// </summary>
        private string GetRegMqConnectionString()
        {
            var regValue = _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileUnity", "MqConnectionString", Microsoft.Win32.RegistryView.Default)
                ?? _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Renvetor Labs\\ProfileUnity", "MqConnectionString", Microsoft.Win32.RegistryView.Default);
            string value = null;
            if (regValue != null)
            {
                value = regValue.ToString();
            }
            return value;
        }
        /// <summary>
        /// Uses the same two-step lookup for the license-server value. The null-conditional call
        /// lets this method run even when no log manager was supplied.
        /// </summary>
        private string GetRegLicenseServerConnectionString()
        {
            var regValue = _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileUnity", "LicenseServerConnectionString", Microsoft.Win32.RegistryView.Default)
                ?? _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Renvetor Labs\\ProfileUnity", "LicenseServerConnectionString", Microsoft.Win32.RegistryView.Default);
            string value = null;
            if (regValue != null)
            {
                _logManager?.WriteDebug("found reg licenseServerConnectionString");
                value = regValue.ToString();
            }
            return value;
        }

        /// <summary>
        /// Uses the same two-step lookup for the FlexDisk value and returns null when neither
        /// registry location has it.
        /// </summary>
        private string GetRegFlexDiskConnectionString()
        {
            var regValue = _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileUnity", "FlexDiskConnectionString", Microsoft.Win32.RegistryView.Default)
                ?? _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Renvetor Labs\\ProfileUnity", "FlexDiskConnectionString", Microsoft.Win32.RegistryView.Default);
            string value = null;
            if (regValue != null)
            {
                _logManager?.WriteDebug("found reg FlexDiskConnectionString");
                value = regValue.ToString();
            }
            return value;
        }

        /// <summary>
        /// Returns a usable ClientSettings even when the manager returns null or throws, so the
        /// caller can read LicenseServerConnectionString without a null check. In those cases the
        /// value is the property of a freshly constructed object.
        /// </summary>
        private ClientSettings GetClientSettings()
        {
            try
            {
                _logManager.WriteDebug("ConnectionStringResults connectionStrings: BrivoTraExeConfig.GetMqConnectionString(" + _appPaths.BrivoTraExeConfig + ");");
                return _clientSettingsManager.Get(false, null) ?? new ClientSettings();
            }
            catch
            {
                return new ClientSettings();
            }
        }

        /// <summary>
        /// Reads the MQ string from the config file at _appPaths.BrivoTraExeConfig and turns any
        /// exception into an empty string. The results loop would show such a string as a passed
        /// "not found" item rather than as a failure.
        /// </summary>
        private string GetBrivoTraMqConnectionString()
        {
            try
            {
                _logManager.WriteDebug("ConnectionStringResults connectionStrings: BrivoTraExeConfig.GetMqConnectionString(" + _appPaths.BrivoTraExeConfig + ");");
                return BrivoTraExeConfig.GetMqConnectionString(_appPaths.BrivoTraExeConfig);
            }
            catch { return ""; }
        }
        /// <summary>
        /// Works like the MQ config getter but for the FlexDisk string. The debug line is written
        /// before the try, so it is logged even when the read fails.
        /// </summary>
        private string GetBrivoTraFlexDiskConnectionString()
        {
            _logManager.WriteDebug("ConnectionStringResults connectionStrings: BrivoTraExeConfig.GetFlexDiskConnectionString(" + _appPaths.BrivoTraExeConfig + ");");
            try
            {
                return BrivoTraExeConfig.GetFlexDiskConnectionString(_appPaths.BrivoTraExeConfig);
            }
            catch { return ""; }
        }
    }
}
