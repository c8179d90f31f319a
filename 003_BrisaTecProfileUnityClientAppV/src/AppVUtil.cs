/*
 * Wraps the App-V client for adding, publishing, unpublishing and removing packages, and for
 * listing packages and applications. The constructor creates a COM configuration object by CLSID
 * and probes it once; if the probe fails with the edition-unavailable HRESULT, a flag set there
 * makes every later health check fail at once. Most package operations first run
 * AppVClientIsHealthy, which combines the service-installed, service-running and IsEnabled checks;
 * on failure they log and return null, an empty list or nothing. Client errors are mostly logged,
 * not rethrown, so callers learn of failure through null or empty returns or the log. Replay and
 * ReplayWithConfig chain add then publish, while Reverse and ReverseAll chain unpublish then
 * optional removal.
 */
namespace BrisaTec.ProfileUnity.Client.AppV
{
    using BrisaTec.ProfileUnity.Client.Framework.Logging;
    using Microsoft.AppV.AppvClientFacade;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Text;

    public class AppVUtil : IAppVUtil
    {
        private readonly ILogManager _logManager;
        /// <summary>
        /// Set in the constructor and stays null only if creating the COM object throws. In that
        /// case the ?. calls below do nothing and their out results stay false.
        /// </summary>
        private readonly IAppManagementConfiguration _appConfig;

        /// <summary>
        /// Checks if the App-V service is even installed on the computer by attempting to obtain a
        /// ServiceController instance for the service.
        /// </summary>
        public bool IsInstalled(string serviceName)
        {
            // Only the controller's existence matters here. TryGetServiceController returns null
            // for any failure, so false covers both a missing service and one that can't be
            // queried.
            using (var controller = TryGetServiceController(serviceName))
            {
                return controller != null;
            }
        }

        /// <summary>
        /// Gets the status of the App-V service. Should be used with <see cref="IsInstalled" /> first in order to
        /// determine that the service even exists.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        public ServiceControllerStatus GetStatus(string serviceName)
        {
            // AppVClientIsHealthy calls this inside its try block, so any exception raised while
            // reading Status there becomes a failed health check.
            using (var controller = TryGetServiceController(serviceName))
            {
                if (controller == null)
                {
                    _logManager.WriteDebug($"Service {serviceName} either does not exist or could not be accessed.");
                }

                return controller.Status;
            }
        }

        /// <summary>
        /// Gets the <see cref="ServiceController"/> instance if one could be created; otherwise
        /// returns <c>null</c>.
        /// </summary>
        /// <param name="serviceName">Service Name</param>
        private ServiceController TryGetServiceController(string serviceName)
        {
            try
            {
                var controller = new ServiceController(serviceName);

                // Accessing the status will cause a deferred exception to be thrown if the service
                // cannot be found.
                if (controller.Status == default(ServiceControllerStatus))
                {
                    // ServiceControllerStatus has no member with value zero, so a zero status is
                    // treated as not found. For a missing service the Status read itself throws,
                    // and the catch below turns that into null.
                    return null;
                }

                return controller;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Field initializers run before this body, so serviceName already holds "AppVClient" when
        /// IsInstalled is called in the catch block.
        /// </summary>
        public AppVUtil(ILogManager logManager)
        {
            _logManager = logManager;

            #region startup error check info
            // Only COMException is caught; any other exception from this block leaves the
            // constructor.
            try
            {
                var t = Type.GetTypeFromCLSID(new Guid("52BC3999-6E52-4E8A-87C4-0A2A0CC359B1"));
                _appConfig = (IAppManagementConfiguration)Activator.CreateInstance(t);
                // The probe makes an unavailable App-V show up here as a COMException, not on
                // first use. Its result is discarded.
                _appConfig.IsEnabled(out _);
            }
            catch (COMException ex)
            {
                // Only this HRESULT sets _appVNotAvailable. Other COM errors fall through to the
                // service check, and _appConfig may then be null, which turns the later COM calls
                // into no-ops.
                if (ex.HResult == unchecked((int)0x8004E001))
                {
                    _logManager.WriteWarning("Warning: App-V is not available on this edition of Windows.");
                    _appVNotAvailable = true;
                }

                // This is logged in addition to the edition warning. The result is not stored, so
                // each health check tests the service again.
                if (!IsInstalled(serviceName))
                {
                    _logManager.WriteWarning("Warning: App-V is not available on this machine.");
                }
            }
			#endregion
		}

        /// <summary>
        /// Set only in the constructor. Once it is true, AppVClientIsHealthy returns false without
        /// touching the service or the COM object.
        /// </summary>
        private readonly bool _appVNotAvailable;
        private string serviceName = "AppVClient";

		/// <summary>
		/// Runs the checks in order and writes a pass/fail line for each into one text block. If
		/// any check throws, "failed." is appended to the line still open and the partial text is
		/// logged as a warning. The result is true only if the service is installed, running and
		/// App-V reports enabled.
		/// </summary>
		public virtual bool AppVClientIsHealthy()
        {
            _logManager.WriteDebug("AppvUtil.AppVClientIsHealthy start");

            //First, check to see if the App-V client was even installed in the Windows edition
            //ie App-V isn't available in Home editions of Windows
            if (_appVNotAvailable)
            {
                _logManager.WriteInfo("App-V cannot be used on this machine; App-V is not available on this edition of Windows.");
                return false;
            }

            //Next perform all other run time checks
            var result = false;
            var healthyAppvClientLogText = new StringBuilder();

            try
            {
                healthyAppvClientLogText.Append("App-V Client Service Installed check:");
                var serviceIsInstalled = IsInstalled(serviceName);
                healthyAppvClientLogText.AppendLine(serviceIsInstalled ? "passed." : "failed.");

                healthyAppvClientLogText.Append("App-V Client Service Running check:");
                bool serviceIsRunning = GetStatus(serviceName) == ServiceControllerStatus.Running;
                
                healthyAppvClientLogText.AppendLine(serviceIsRunning ? "passed." : "failed.");
                healthyAppvClientLogText.Append("App-V Enabled check: ");

                var appvIsEnabled = IsEnabled();
                healthyAppvClientLogText.AppendLine(appvIsEnabled ? "passed." : "failed.");

                // Example: installed true, running false, enabled true gives false. The full
                // pass/fail text is still written at debug level below.
                result = serviceIsInstalled && serviceIsRunning && appvIsEnabled;
            }
            catch
            {
                healthyAppvClientLogText.AppendLine("failed.");
                _logManager.WriteWarning($"App-V health check failed: \n{healthyAppvClientLogText}");
                return false;
            }

            _logManager.WriteDebug(healthyAppvClientLogText.ToString());
            _logManager.WriteDebug("AppvUtil.AppVClientIsHealthy end");
            return result;
        }

        /// <summary>
        /// Determines if library exists.
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is installed] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        public bool LibraryExists()
        {
            // Loads the client COM consumer assembly by its full strong name and looks up the
            // package type. Any exception gives false.
            try
            {
                var library = System.Reflection.Assembly.Load("Microsoft.AppV.AppvClientComConsumer, Version=10.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                library.GetType("Microsoft.AppV.AppvClientFacade.AppvClientPackageImpl");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts from false, so a null _appConfig or any caught COM error reports disabled. The
        /// edition-unavailable HRESULT is logged apart from other COM errors, and non-COM
        /// exceptions reach the caller.
        /// </summary>
        public virtual bool IsEnabled()
        {
            _logManager.WriteDebug("AppvUtil.IsEnabled start");

            var isEnabled = false;

            try
            {
                _appConfig?.IsEnabled(out isEnabled);
            }
			catch (COMException ex) when (ex.HResult == unchecked((int)0x8004E001))
			{
                _logManager.WriteDebug($"IsEnabled failed: App-V is not available on this edition of Windows.");
				_logManager.WriteInfo("App-V is not available on this edition of Windows.");
            }
            catch (COMException ex)
            {
                _logManager.WriteInfo($"App-V status check failed: {ex.Message}");
            }
            _logManager.WriteDebug("AppvUtil.IsEnabled end");
            return isEnabled;
        }

        /// <summary>
        /// Same pattern as IsEnabled: false unless the COM object is present and reports a reboot
        /// as required, and only COM errors are caught.
        /// </summary>
        public virtual bool IsRebootRequired()
        {
            _logManager.WriteDebug("AppvUtil.IsRebootRequired start");
            var isRequired = false;

            try
            {
                
                _appConfig?.IsRebootRequired(out isRequired);
            }
			catch (COMException ex) when (ex.HResult == unchecked((int)0x8004E001))
			{
                _logManager.WriteDebug($"IsRebootRequired failed: App-V is not available on this edition of Windows.");
				_logManager.WriteInfo("App-V is not available on this edition of Windows.");
            }
            catch (COMException ex)
            {
                _logManager.WriteInfo($"App-V status check failed: {ex.Message}");
            }
            _logManager.WriteDebug("AppvUtil.IsRebootRequired end");
            return isRequired;
        }

        public virtual void EnableAppV()
        {
            _logManager.WriteDebug("AppvUtil.EnableAppV start");

            try
            {
                // Failures are logged at debug level only and not rethrown, so a caller must check
                // IsEnabled again to know whether this took effect.
                _appConfig?.Enable(AppmanServiceConfiguration.AppmanServiceConfig_None);
            }
            catch (COMException e)
            {
                if (e.HResult == unchecked((int)0x8004E001))
                {
                    _logManager.WriteDebug($"EnableAppV failed: App-V is not available on this edition of Windows.");
                    _logManager.WriteDebug("App-V is not available on this edition of Windows.");
                }

                _logManager.WriteDebug($"App-V operation failed: {e.Message}");
            }
            _logManager.WriteDebug("AppvUtil.EnableAppV end");
        }

        public virtual void DisableAppV()
        {
            _logManager.WriteDebug("AppvUtil.DisableAppV start");

            try
            {
                // Like EnableAppV, any COM failure is logged at debug level only and the method
                // returns normally.
                _appConfig?.Disable();
            }
            catch (COMException e)
            {
                if (e.HResult == unchecked((int)0x8004E001))
                {
                    _logManager.WriteDebug($"DisableAppV failed: App-V is not available on this edition of Windows.");
                    _logManager.WriteDebug("App-V is not available on this edition of Windows.");
                }

                _logManager.WriteDebug($"App-V operation failed: {e.Message}");
            }
            _logManager.WriteDebug("AppvUtil.DisableAppV end");
        }

        /// <summary>
        /// policy is passed to Add as its second argument; ReplayWithConfig passes a deployment
        /// configuration path here, and a null or empty value falls back to the "&lt;DEFAULT&gt;"
        /// marker. The package object is returned only when Add succeeds. A failed health check or
        /// a ClientException gives null, while other exception types propagate to the caller.
        /// </summary>
        public virtual AppvClientPackageImpl AddPackage(string path, string policy = "<DEFAULT>")
        {
            if (string.IsNullOrEmpty(policy))
            {
                policy = "<DEFAULT>";
            }

            _logManager.WriteDebug($"AppvUtil.AddPackage {path} {policy}");
            if (!AppVClientIsHealthy())
            {
                _logManager.WriteInfo("Cannot add App-V package.");
                return null;
            }

            try
            {
                var impl = new AppvClientPackageImpl(path);
                impl.Add(path, policy);

                return impl;
            }
            catch (ClientException e)
            {
                // Each HRESULT gets its own message. 0x80070057 is reported as an invalid XML
                // configuration, which matters when policy points at a deployment config file.
                if (e.HResult == unchecked((int)0x8004E002))
                {
                    _logManager.WriteInfo($"App-V Add failed: Short file name creation (8dot3) is disabled.");
                }
                else if (e.HResult == unchecked((int)0x80070057))
                {
                    _logManager.WriteInfo($"App-V Add failed: XML Configuration document could not be loaded because it is invalid.");
                }
                else
                {
                    _logManager.WriteInfo($"App-V Add failed ({e.HResult}): {e.Message}");
                }
            }

            return null;
        }

        /// <summary>
        /// Publish App-V package on the local machine
        /// </summary>
        /// <param name="clientImpl">App-V package, a file with the .appv extension</param>
        /// <param name="scope">App-V scope, 0 for user or 1 for global</param>
        public virtual void PublishPackage(AppvClientPackageImpl clientImpl, PublishScope scope = PublishScope.USER)
        {
            // clientImpl must be non-null, since its Path is read for the log before any check
            // runs.
            _logManager.WriteDebug($"AppvUtil.PublishPackage {clientImpl.Path} {scope}");
            _logManager.WriteDebug(clientImpl);
            if (!AppVClientIsHealthy())
            {
                _logManager.WriteInfo("Cannot publish App-V package.");
                return;
            }

            try
            {
                // Global publishing passes null as the user config and user publishing passes the
                // "<DEFAULTUSERCONFIG>" marker; the second argument is always an empty string
                // here.
                var userConfig = scope == PublishScope.GLOBAL ? null : "<DEFAULTUSERCONFIG>";
                clientImpl.Publish(scope, "", userConfig);
            }
            catch (ClientException e)
            {
                if (e.HResult == unchecked((int)0x8004E002))
                {
                    _logManager.WriteInfo($"App-V Publish failed: Short file name creation (8dot3) is disabled.");
                }
                else
                {
                    _logManager.WriteInfo($"App-V Publish failed: {e.Message}");
                }
            }
        }

        public virtual void UnPublishPackage(AppvClientPackageImpl clientImpl, PublishScope scope = PublishScope.USER, bool forceStop = true)
        {
            _logManager.WriteDebug($"AppvUtil.UnPublishPackage {clientImpl.Path} {scope} {forceStop}");
            _logManager.WriteDebug(clientImpl);

            if (!AppVClientIsHealthy())
            {
                _logManager.WriteDebug("Cannot un-publish App-V package.");
                return;
            }

            try
            {
                // A package in use by the current user is stopped, with Stop(false), only when
                // forceStop is set. Otherwise Unpublish runs on the package as it is, and any
                // ClientException it raises is logged below.
                if (clientImpl.InUseByCurrentUser && forceStop)
                {
                    _logManager.WriteDebug("stopping");
                    clientImpl.Stop(false);
                }

                _logManager.WriteDebug("unpublishing");
                clientImpl.Unpublish(scope, "");
            }
            catch (ClientException e)
            {
                if (e.HResult == unchecked((int)0x8004E002))
                {
                    _logManager.WriteInfo($"App-V Un-Publish failed: Short file name creation (8dot3) is disabled.");
                }
                else
                {
                    _logManager.WriteInfo($"App-V Un-Publish failed: {e.Message}");
                }
            }
        }
        #region Behind the scenes COM object call methods

        /// <summary>
        /// Loads the client assembly and type by reflection, builds the package from its IDs and
        /// invokes Remove, first with no arguments and then, on any failure, with a single false
        /// argument. If both attempts fail, the first error is reported at info level and the
        /// second only at debug level. The outer ClientException and TargetInvocationException
        /// catches cover failures in loading the assembly or creating the instance, because the
        /// inner attempts catch every exception themselves.
        /// </summary>
        public virtual void RemovePackage(Guid packageId, Guid versionId)
        {
            _logManager.WriteDebug($"AppvUtil.RemovePackage {packageId} {versionId}");
            if (!AppVClientIsHealthy())
            {
                _logManager.WriteInfo("Cannot remove App-V package.");
                return;
            }

            try
            {
                var library = System.Reflection.Assembly.Load("Microsoft.AppV.AppvClientComConsumer, Version=10.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                var appvImpl = library.GetType("Microsoft.AppV.AppvClientFacade.AppvClientPackageImpl");
                var instance = Activator.CreateInstance(appvImpl, new object[] { packageId, versionId });

                try
                {
                    // A null argument array calls the parameterless Remove overload; the retry
                    // below passes one argument to select the overload that takes a bool.
                    appvImpl.InvokeMember("Remove", System.Reflection.BindingFlags.Default | System.Reflection.BindingFlags.InvokeMethod, null, instance, null);
                }
                catch (Exception e)
                {
                    try
                    {
                        _logManager.WriteDebug($"Failed to remove the App-V package due to an error: {e.Message}\n\nAttempting an alternative method...");
                        var methodParams = new object[] { false };
                        appvImpl.InvokeMember("Remove", System.Reflection.BindingFlags.Default | System.Reflection.BindingFlags.InvokeMethod, null, instance, methodParams);
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteDebug($@"Second attempt to remove the App-V package failed ({ex.Message}).");
                        _logManager.WriteInfo($"App-V Remove failed: {e.Message}");
                    }
                }
            }
            catch (ClientException e)
            {
                if (e.HResult == unchecked((int)0x8004E002))
                {
                    _logManager.WriteInfo($"App-V Remove failed: Short file name creation (8dot3) is disabled.");
                }
                else
                {
                    _logManager.WriteInfo($"App-V Remove failed: {e.Message}");
                }
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                _logManager.WriteInfo($"App-V Remove failed: {e.InnerException?.Message ?? e.Message}");
            }
        }
        #endregion

        #region Older methods - there should be compatible methods above for all purposes, but if you need a method that accepts a filepath....

        /// <summary>
        /// Same reflection path as the ID overload, but the package is built from a file path and
        /// the attempts run in the other order: Remove(false) first, then Remove with no arguments.
        /// </summary>
        public virtual void RemovePackage(string path)
        {
            _logManager.WriteDebug($"AppvUtil.RemovePackage {path}");
            if (!AppVClientIsHealthy())
            {
                _logManager.WriteDebug("Cannot remove App-V package.");
                return;
            }

            try
            {
                var library = System.Reflection.Assembly.Load("Microsoft.AppV.AppvClientComConsumer, Version=10.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                var appvImpl = library.GetType("Microsoft.AppV.AppvClientFacade.AppvClientPackageImpl");
                var instance = Activator.CreateInstance(appvImpl, new object[] { path });

                try
                {
                    var methodParams = new object[] { false };
                    appvImpl.InvokeMember("Remove", System.Reflection.BindingFlags.Default | System.Reflection.BindingFlags.InvokeMethod, null, instance, methodParams);
                }
                catch (Exception e)
                {
                    try
                    {
                        _logManager.WriteDebug($"Failed to remove the App-V package ({e.Message}).\n\nAttempting an alternative method...");
                        appvImpl.InvokeMember("Remove", System.Reflection.BindingFlags.Default | System.Reflection.BindingFlags.InvokeMethod, null, instance, null);
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteDebug($@"Second attempt to remove the App-V package failed ({ex.Message}).");
                        _logManager.WriteInfo($"App-V Remove failed: {e.Message}");
                    }
                }
            }
            catch (ClientException e)
            {
                if (e.HResult == unchecked((int)0x8004E002))
                {
                    _logManager.WriteInfo($"App-V Remove failed: Short file name creation (8dot3) is disabled.");
                }
                else
                {
                    _logManager.WriteInfo($"App-V Remove failed: {e.Message}");
                }
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                _logManager.WriteInfo($"App-V Remove failed: {e.InnerException?.Message ?? e.Message}");
            }

            _logManager.WriteDebug($"AppvUtil.RemovePackage {path} succeeded.");
        }

        /// <summary>
        /// all selects ENUMERATE_ALL over NONE. An unhealthy client or any exception returns an
        /// empty list, never null, so an empty result cannot tell failure from having no
        /// applications.
        /// </summary>
        public virtual List<AppvClientApplicationImpl> GetApplications(bool all = false)
        {
            _logManager.WriteDebug($"AppvUtil.GetApplications {all}");
            if (!AppVClientIsHealthy())
            {
                return new List<AppvClientApplicationImpl>();
            }

            try
            {
                var flags = all
                    ? CatalogEnumerationFlags.CATALOG_ENUMERATION_FLAGS_ENUMERATE_ALL
                    : CatalogEnumerationFlags.CATALOG_ENUMERATION_FLAGS_NONE;
                return AppvClientApplicationImpl.GetApplications(flags).ToList();
            }
            catch (Exception e)
            {
                _logManager.WriteInfo($"App-V Get Applications failed: {e.Message}");
            }

            return new List<AppvClientApplicationImpl>();
        }

        /// <summary>
        /// Same flag choice and empty-list fallback as GetApplications. ReverseAll relies on the
        /// empty list to do nothing when the client is unhealthy.
        /// </summary>
        public virtual List<AppvClientPackageImpl> GetPackages(bool all = false)
        {
            _logManager.WriteDebug($"AppvUtil.GetPackages {all}");
            if (!AppVClientIsHealthy())
            {
                return new List<AppvClientPackageImpl>();
            }

            try
            {
                var flags = all
                    ? CatalogEnumerationFlags.CATALOG_ENUMERATION_FLAGS_ENUMERATE_ALL
                    : CatalogEnumerationFlags.CATALOG_ENUMERATION_FLAGS_NONE;
                return AppvClientPackageImpl.GetPackages(flags).ToList();
            }
            catch (Exception e)
            {
                _logManager.WriteInfo($"App-V Get Packages failed: {e.Message}");
            }

            return new List<AppvClientPackageImpl>();
        }

        /// <summary>
        /// Gets an App-V package object from the App-V client
        /// using just the package GUID and version GUID.
        /// </summary>
        /// <param name="packageId">Package Id</param>
        /// <param name="versionId">Version Id</param>
        /// <returns>AppvClientPackageImpl</returns>
        public virtual AppvClientPackageImpl GetPackageImpl(Guid packageId, Guid versionId)
        {
            // Unlike most operations here, these lookups skip the health check. Any exception from
            // the constructor is logged and null is returned.
            _logManager.WriteDebug($"AppvUtil.GetPackageImpl {packageId} {versionId}");
            try
            {
                return new AppvClientPackageImpl(packageId, versionId);
            }
            catch (Exception e)
            {
                _logManager.WriteInfo($"App-V Get Package object failed: {e.Message}");
            }

            return null;
        }

		/// <summary>
		/// Gets an App-V package object from the App-V client.
		/// </summary>
		/// <param name="path">Path to App-V package</param>
		/// <returns>AppvClientPackageImpl</returns>
		public virtual AppvClientPackageImpl GetPackageImpl(string path)
		{
			// Same as the ID overload but keyed by package path. Reverse uses this when it is
			// given no package object.
			_logManager.WriteDebug($"AppvUtil.GetPackageImpl {path}");
			try
			{
				return new AppvClientPackageImpl(path);
			}
			catch (Exception e)
			{
				_logManager.WriteInfo($"App-V Get Package object failed: {e.Message}");
			}

            return null;
		}

		/// <summary>
        /// Run a App-V folder
        /// </summary>
        /// <param name="file"></param>
        /// <param name="globalScope"></param>
        public virtual void Replay(string file, bool globalScope)
        {
            // No policy is passed to AddPackage, so it uses the "<DEFAULT>" marker, and a null
            // result ends the run before publishing. Add and Publish each run their own health
            // check, so the client is checked twice.
            _logManager.WriteDebug($"AppvUtil.Replay {file} {globalScope}");
            
            //Add
            var appv = AddPackage(file);
            if (appv == null)
            {
                _logManager.WriteDebug($"AddPackage failed; App-V client did not respond, done");
                return;
            }

            //Publish
            PublishPackage(appv, globalScope ? PublishScope.GLOBAL : PublishScope.USER);
        }

        /// <summary>
        /// Run a App-V folder with deployment and user configurations
        /// </summary>
        /// <param name="file"></param>
        /// <param name="globalScope"></param>
        /// <param name="deploymentConfigPath">Path to deployment configuration</param>
        /// <param name="userConfigPath">Path to user configuration</param>
        public virtual void ReplayWithConfig(string file, bool globalScope, string deploymentConfigPath = null, string userConfigPath = null)
        {
            // Choice of user config for USER scope: a given userConfigPath is used as is; with
            // neither path set, the "<DEFAULTUSERCONFIG>" marker is used. With only
            // deploymentConfigPath set, its UserConfiguration section is extracted to a uniquely
            // named temp file, or the marker is used if extraction returns false. GLOBAL scope
            // publishes with null for both strings and ignores userConfigPath.
            var scope = globalScope ? PublishScope.GLOBAL : PublishScope.USER;
            _logManager.WriteDebug($"AppvUtil.ReplayWithConfig {file} | {scope} | {deploymentConfigPath} | {userConfigPath}");

            if (!AppVClientIsHealthy())
            {
                _logManager.WriteInfo("Cannot publish App-V package.");
                return;
            }

            string tempUserConfigPath = null;

            try
            {
                // Add package with deployment configuration
                var appv = AddPackage(file, deploymentConfigPath);
                // AddPackage received deploymentConfigPath as its policy, replacing a null or
                // empty value with "<DEFAULT>", and repeated the health check done above. Null
                // here covers both an unhealthy client and a ClientException during Add.
                if (appv == null)
                {
                    _logManager.WriteError("Failed to add package - AddPackage returned null");
                    return;
                }

                // For global scope, we don't need user configuration
                if (scope == PublishScope.GLOBAL)
                {
                    appv.Publish(scope, null, null);
                }
                else
                {
                    // For user scope, we need to handle user configuration
                    if (string.IsNullOrEmpty(userConfigPath))
                    {
                        if (string.IsNullOrEmpty(deploymentConfigPath))
                        {
                            // No configuration files provided, use default
                            userConfigPath = "<DEFAULTUSERCONFIG>";
                        }
                        else
                        {
                            // Extract user configuration from deployment config
                            tempUserConfigPath = Path.Combine(Path.GetTempPath(), $"UserConfig_{Guid.NewGuid()}.xml");
                            
                            // The temp path is assigned before extraction, so the finally block
                            // deletes any partly written file even when extraction returns false.
                            // A new GUID in the file name keeps separate runs from sharing one
                            // file.
                            if (AppVConfigExtractor.ExtractUserConfigFromDeploymentConfig(deploymentConfigPath, tempUserConfigPath))
                            {
                                userConfigPath = tempUserConfigPath;
                                _logManager.WriteDebug($"Extracted user config to temp file: {tempUserConfigPath}");
                            }
                            else
                            {
                                // Fallback to default if extraction fails
                                userConfigPath = "<DEFAULTUSERCONFIG>";
                            }
                        }
                    }

                    // Publish with user scope
                    _logManager.WriteDebug($"AppvUtil.ReplayWithConfig publishing {scope} | {userConfigPath}");
                    // This calls Publish directly instead of going through PublishPackage, so its
                    // exceptions land in the catch below, which handles every exception type by
                    // HResult.
                    appv.Publish(scope, "", userConfigPath);
                }

                _logManager.WriteInfo("Successfully published App-V package with configuration support");
            }
            catch (Exception e)
            {
                // Matches on the exception's HResult for every exception type, not just
                // ClientException, and logs the full exception at debug level.
                if (e.HResult == unchecked((int)0x8004E002))
                {
                    _logManager.WriteInfo($"App-V Publish failed: Short file name creation (8dot3) is disabled.");
                }
                else
                {
                    _logManager.WriteInfo($"App-V Publish failed: {e.Message}");
                }
                _logManager.WriteDebug($"Exception details: {e}");
            }
            finally
            {
                // Clean up temporary user config file
                if (!string.IsNullOrEmpty(tempUserConfigPath))
                {
                    // The finally block also runs on the early returns above; tempUserConfigPath
                    // is still null then and nothing is deleted. A failed delete is only logged,
                    // so it never hides the publish outcome.
                    try
                    {
                        File.Delete(tempUserConfigPath);
                        _logManager.WriteDebug($"Deleted temp user config: {tempUserConfigPath}");
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteDebug($"Failed to delete temp file {tempUserConfigPath}: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Uses the given package object when one is supplied, otherwise builds one from file; a
        /// supplied object must be an AppvClientPackageImpl or the cast throws. Unpublishing is
        /// always USER-scoped with forceStop. Removal happens only when remove is true and file is
        /// non-null, through the path overload, so a caller passing only an object never triggers
        /// removal.
        /// </summary>
        public virtual void Reverse(string file, bool remove, object appvClientPackageImpl = null)
        {
            _logManager.WriteDebug($"AppvUtil.Reverse {file} {remove} {appvClientPackageImpl}");
            //Get the app-v info
            var singlePackageImpl = appvClientPackageImpl == null
                ? GetPackageImpl(file) //get it from file
                : (AppvClientPackageImpl)appvClientPackageImpl; //or use an existing object to save time
            if (singlePackageImpl == null)
            {
                _logManager.WriteDebug($"singlePackageImpl == null, done");
                return;
            }

            //UnPublish
            UnPublishPackage(singlePackageImpl, scope: PublishScope.USER, forceStop: true);

            //Remove
            if (remove && file != null)
            {
                RemovePackage(file);
            }
            else
            {
                _logManager.WriteDebug($"remove was '{remove}', will not remove");
            }
        }

        /// <summary>
        /// Lists packages with all set, then unpublishes each at user scope with removal off, so
        /// the packages stay added. Each Reverse repeats the health check for its package.
        /// </summary>
        public virtual void ReverseAll()
        {
            _logManager.WriteDebug("AppvUtil.ReverseAll");
            var appvClientPackages = GetPackages(true);
            foreach (var appvClientPackage in appvClientPackages)
            {
                Reverse(null, false, appvClientPackage);
            }
        }

        #endregion
    }
}
