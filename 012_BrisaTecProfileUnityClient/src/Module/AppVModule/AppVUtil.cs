using Microsoft.AppV.AppvClientFacade;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.AppVModule
{
	/// <summary>
	/// Wraps the local App-V client: health checks, enable or disable, and package add, publish,
	/// unpublish, remove and listing. Operations that need a working client return null, an empty
	/// list or nothing when the health check fails.
	/// </summary>
	public class AppVUtil : IAppVUtil
	{
		/// <summary>
		/// HRESULT raised by the configuration COM object when this Windows edition has no App-V
		/// support; the unchecked cast keeps the high bit as a negative int so it compares equal to
		/// HResult.
		/// </summary>
		private const int APP_V_NOT_AVAILABLE = unchecked((int)0x8004E001);

		/// <summary>
		/// HRESULT from package operations when 8dot3 short file name creation is turned off on the
		/// volume.
		/// </summary>
		private const int SHORT_NAME_CREATION_DISABLED = unchecked((int)0x8004E002);

		private readonly ILogManager _logManager;

		private readonly IAppManagementConfiguration _appConfig;

		/// <summary>
		/// Set only in the constructor; once true, AppVClientIsHealthy short-circuits and every
		/// package operation is refused.
		/// </summary>
		private readonly bool _appVNotAvailable;
		private string serviceName = "AppVClient";

		public AppVUtil(ILogManager logManager)
		{
			_logManager = logManager;
			try
			{
				// Creates the App-V configuration object by CLSID at run time, so the assembly
				// loads on machines without App-V and the failure surfaces as a COMException here.
				Type type = Marshal.GetTypeFromCLSID(new Guid("52BC3999-6E52-4E8A-87C4-0A2A0CC359B1"));
				_appConfig = (IAppManagementConfiguration)Activator.CreateInstance(type);
				// Probe call: creating the object can succeed on an unsupported edition, and only
				// a real method call raises APP_V_NOT_AVAILABLE.
				_appConfig.IsEnabled(out var _);
			}
			catch (COMException ex)
			{
				if (ex.HResult == APP_V_NOT_AVAILABLE)
				{
					_logManager.WriteWarning("Warning: App-V is not available on this edition of Windows.");
					_appVNotAvailable = true;
				}
				// Any COM failure, not only the edition one, also checks for the client service so
				// the log says whether it is missing altogether.
				if (!IsInstalled(serviceName))
				{
					_logManager.WriteWarning("Warning: App-V is not available on this machine.");
				}

			}
		}

		/// <summary>
		/// Throws NullReferenceException when the service is missing, inaccessible or stopped,
		/// because TryGetServiceController returns null in all three cases; callers must be ready
		/// for that.
		/// </summary>
		public ServiceControllerStatus GetStatus(string serviceName)
		{
			using (var sc = TryGetServiceController(serviceName))
			{
				if (sc == null) _logManager.WriteDebug("Service " + serviceName + " either does not exist or could not be accessed.");
				return sc.Status;
			}
		}

		/// <summary>
		/// A stopped service counts as not installed here, because TryGetServiceController returns
		/// null for Stopped.
		/// </summary>
		public bool IsInstalled(string serviceName)
		{
			using (var sc = TryGetServiceController(serviceName))
			{
				return (sc != null);
			}
		}

		/// <summary>
		/// Get an instance of the service controller safely. Attempting to access a service controller that does 
		/// not exist will throw an exception.
		/// </summary>
		/// <param name="serviceName">Name of the service to retrieve.</param>
		/// <returns>An instance of a ServiceController; Null, if the service does not exist, could not be accessed or is stopped.</returns>
		private ServiceController TryGetServiceController(string serviceName)
		{
			try
			{
				var sc = new ServiceController(serviceName);

				// Stopped is folded into the null result, so callers cannot tell a stopped service
				// from an absent one.
				if (sc.Status == ServiceControllerStatus.Stopped)
				{
					return null;
				}

				return sc;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// App-V is deemed healthy if it can be considered enabled and the App-V service exists and is running.
		/// </summary>
		/// <returns>
		/// True if healthy, false otherwise.
		/// </returns>
		[LogAttribute(Args = true)]
		public virtual bool AppVClientIsHealthy()
		{
			if (_appVNotAvailable)
			{
				_logManager.WriteInfo("App-V cannot be used on this machine; App-V is not available on this edition of Windows.");
				return false;
			}

			bool isAppVHealthy;
			// Collects one pass/fail line per check; on an exception the partial text shows which
			// check was running.
			StringBuilder healthCheck = new StringBuilder();

			try
			{
				// check for service
				healthCheck.Append("App-V Client Service Installed check:");
				var isServiceInstalled = IsInstalled(serviceName);
				healthCheck.AppendLine(isServiceInstalled ? "passed." : "failed.");

				// check for service running
				healthCheck.Append("App-V Client Service Running check:");
				// GetStatus throws when the service is missing or stopped; the catch below turns
				// that into an unhealthy result.
				var isServiceRunning = GetStatus(serviceName) == ServiceControllerStatus.Running;
				healthCheck.AppendLine(isServiceRunning ? "passed." : "failed.");

				// check for app-v enabled
				healthCheck.Append("App-V Enabled check: ");
				var isEnabled = IsEnabled();
				healthCheck.AppendLine(isEnabled ? "passed." : "failed.");


				isAppVHealthy = isServiceInstalled && isServiceRunning && isEnabled;
			}
			catch
			{
				// Completes the check line that was open when the exception happened.
				healthCheck.AppendLine("failed.");
				_logManager.WriteWarning(string.Format("App-V health check failed: \n{0}", healthCheck));

				return false;
			}

			_logManager.WriteDebug(healthCheck.ToString());

			return isAppVHealthy;
		}
		/// <summary>
		/// True only if the App-V COM consumer assembly, at that exact strong name, can be loaded.
		/// </summary>
		public bool LibraryExists()
		{
			try
			{
				var lib = Assembly.Load("Microsoft.AppV.AppvClientComConsumer, Version=10.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
				Type type = lib.GetType("Microsoft.AppV.AppvClientFacade.AppvClientPackageImpl");
			}
			catch
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Determines whether App-V is enabled as a server feature.
		/// When App-V is enabled, the App-V agents and services are running.
		/// When App-V is disabled, the App-V agents and services are not running.
		/// </summary>
		/// <returns>True, if App-V is enabled; otherwise, false.</returns>
		[LogAttribute(Args = true)]
		public virtual bool IsEnabled()
		{
			// Stays false when the COM call throws, so any failure reads as disabled.
			bool retval = false;

			try
			{
				_appConfig?.IsEnabled(out retval);
			}
			catch (COMException ex)
			{
				if (ex.HResult == APP_V_NOT_AVAILABLE)
				{
					_logManager.WriteDebug("IsEnabled failed: App-V is not available on this edition of Windows.");
					_logManager.WriteInfo("App-V is not available on this edition of Windows.");
				}
				else
				{
					_logManager.WriteInfo("App-V status check failed: " + ex.Message);
				}
			}

			return retval;
		}

		/// <summary>
		/// Determines whether App-V is waiting on reboot.
		/// </summary>
		/// <returns>True, if App-V is requesting a reboot; otherwise, false.</returns>
		[LogAttribute(Args = true)]
		public virtual bool IsRebootRequired()
		{
			// Stays false when the COM call throws, so a failure reads as no reboot needed.
			var retval = false;

			try
			{
				_appConfig?.IsRebootRequired(out retval);
			}
			catch (COMException ex)
			{
				if (ex.HResult == APP_V_NOT_AVAILABLE)
				{
					_logManager.WriteDebug("IsRebootRequired failed: App-V is not available on this edition of Windows.");
					_logManager.WriteInfo("App-V is not available on this edition of Windows.");
				}
				else
				{
					_logManager.WriteInfo("App-V status check failed: " + ex.Message);
				}
			}

			return retval;
		}

		/// <summary>
		/// Enables App-V as a server feature.
		/// When App-V is enabled, the App-V agents and services are running.
		/// When App-V is disabled, the App-V agents and services are not running.
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual void EnableAppV()
		{
			try
			{
					// None asks only to enable the feature, without the StartService or
					// RegisterInboxTemplates flags.
					_appConfig?.Enable(AppmanServiceConfiguration.AppmanServiceConfig_None);
			}
			catch (COMException ex)
			{
				if (ex.HResult == APP_V_NOT_AVAILABLE)
				{
					_logManager.WriteDebug("EnableAppV failed: App-V is not available on this edition of Windows.");
					_logManager.WriteDebug("App-V is not available on this edition of Windows.");
				}

				_logManager.WriteDebug("App-V operation failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Disables App-V as a server feature.
		/// When App-V is enabled, the App-V agents and services are running.
		/// When App-V is disabled, the App-V agents and services are not running.
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual void DisableAppV()
		{
			try
			{

					_appConfig?.Disable();
			}
			catch (COMException ex)
			{
				if (ex.HResult == APP_V_NOT_AVAILABLE)
				{
					_logManager.WriteDebug("DisableAppV failed: App-V is not available on this edition of Windows.");
					_logManager.WriteDebug("App-V is not available on this edition of Windows.");
				}

				_logManager.WriteDebug("App-V operation failed: " + ex.Message);
			}
		}

		/// <summary>
		/// Adds an App-V package (from an App-V package (appv) file) and optional specified policy
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual AppvClientPackageImpl AddPackage(string path, string policy = "<DEFAULT>")
		{
			// Every package operation first runs the full health check, so each call queries the
			// service and the COM object again.
			if (!AppVClientIsHealthy())
			{
				_logManager.WriteInfo("Cannot add App-V package.");
				return null;
			}

			try
			{
				AppvClientPackageImpl package = new AppvClientPackageImpl(path);
				package.Add(path, policy);
				return package;
			}
			catch (ClientException ex)
			{
				if (ex.HResult == SHORT_NAME_CREATION_DISABLED)
				{
					_logManager.WriteInfo("App-V Add failed: Short file name creation (8dot3) is disabled.");
				}
				else
				{
					_logManager.WriteInfo("App-V Add failed: " + ex.Message);
				}
				return null;
			}
		}

		/// <summary>
		/// Publishes an App-V package at the specified scope
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual void PublishPackage(AppvClientPackageImpl clientImpl, PublishScope scope = PublishScope.Local)
		{
			_logManager.WriteDebug(clientImpl);
			if (!AppVClientIsHealthy())
			{
				_logManager.WriteInfo("Cannot publish App-V package.");
				return;
			}

			try
			{
				// Global publishing passes no user configuration; any other scope uses the default
				// user configuration.
				var userConfig = (scope == PublishScope.Global) ? null : "<DEFAULTUSERCONFIG>";
				clientImpl.Publish(scope, "", userConfig);
			}
			catch (ClientException ex)
			{
				if (ex.HResult == SHORT_NAME_CREATION_DISABLED)
				{
					_logManager.WriteInfo("App-V Publish failed: Short file name creation (8dot3) is disabled.");
				}
				else
				{
					_logManager.WriteInfo("App-V Publish failed: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Un-publishes an App-V package from the specified scope
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual void UnPublishPackage(AppvClientPackageImpl clientImpl, PublishScope scope = PublishScope.Local, bool forceStop = true)
		{
			_logManager.WriteDebug(clientImpl);
			if (!AppVClientIsHealthy())
			{
				_logManager.WriteDebug("Cannot un-publish App-V package.");
				return;
			}

			try
			{
				// if the package is in use and stopping is requested, stop it first
				if (clientImpl.InUseByCurrentUser && forceStop)
				{
					_logManager.WriteDebug("stopping");
					clientImpl.Stop(false);
				}

				// un-publish
				_logManager.WriteDebug("unpublishing");
				clientImpl.Unpublish(scope, "");
			}
			catch (ClientException ex)
			{
				if (ex.HResult == SHORT_NAME_CREATION_DISABLED)
				{
					_logManager.WriteInfo("App-V Un-Publish failed: Short file name creation (8dot3) is disabled.");
				}
				else
				{
					_logManager.WriteInfo("App-V Un-Publish failed: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Remove an App-V package with specified ID
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual void RemovePackage(Guid packageId, Guid versionId)
		{
			if (!AppVClientIsHealthy())
			{
				_logManager.WriteInfo("Cannot remove App-V package.");
				return;
			}

			try
			{
				// The package type is loaded by strong name and Remove is called by reflection, so
				// the right overload is picked at run time.
				var lib = Assembly.Load("Microsoft.AppV.AppvClientComConsumer, Version=10.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
				Type type = lib.GetType("Microsoft.AppV.AppvClientFacade.AppvClientPackageImpl");
				object impl = Activator.CreateInstance(type, new object[] { packageId, versionId });
				try
				{
					type.InvokeMember("Remove",
					BindingFlags.InvokeMethod,
					null,
					impl,
					null);
				}
				catch (Exception ex)
				{
					try
					{
						_logManager.WriteDebug("Failed to remove the App-V package due to an error: " + ex.Message + "\n\nAttempting an alternative method...");

						// Second try calls the Remove overload that takes one bool argument, with
						// false.
						var retryArgs = new object[] { false };
						type.InvokeMember("Remove",
							BindingFlags.InvokeMethod,
							null,
							impl,
							retryArgs);
					}
					catch (Exception sex)
					{
						_logManager.WriteDebug("Second attempt to remove the App-V package failed (" + sex.Message + ").");
						// Logs the first error, not the retry's, as the reported failure.
						_logManager.WriteInfo("App-V Remove failed: " + ex.Message);
					}
				}
			}
			catch (TargetInvocationException ex)
			{
				_logManager.WriteInfo("App-V Remove failed: " + (ex.InnerException ?? ex).Message);
			}
			catch (ClientException ex)
			{
				if (ex.HResult == SHORT_NAME_CREATION_DISABLED)
				{
					_logManager.WriteInfo("App-V Remove failed: Short file name creation (8dot3) is disabled.");
				}
				else
				{
					_logManager.WriteInfo("App-V Remove failed: " + ex.Message);
				}
			}
		}

		/// <summary> 
		/// Remove an App-V package from path
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual void RemovePackage(string path)
		{
			if (!AppVClientIsHealthy())
			{
				_logManager.WriteDebug("Cannot remove App-V package.");
				return;
			}

			try
			{
				var lib = Assembly.Load("Microsoft.AppV.AppvClientComConsumer, Version=10.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
				Type type = lib.GetType("Microsoft.AppV.AppvClientFacade.AppvClientPackageImpl");
				object impl = Activator.CreateInstance(type, new object[] { path });
				try
				{
					type.InvokeMember("Remove",
					BindingFlags.InvokeMethod,
					null,
					impl,
					null);
				}
				catch (Exception ex)
				{
					try
					{
						_logManager.WriteDebug("Failed to remove the App-V package due to an error: " + ex.Message + "\n\nAttempting an alternative method...");

						var retryArgs = new object[] { false };
						type.InvokeMember("Remove",
							BindingFlags.InvokeMethod,
							null,
							impl,
							retryArgs);
					}
					catch (Exception sex)
					{
						_logManager.WriteDebug("Second attempt to remove the App-V package failed (" + sex.Message + ").");
						_logManager.WriteInfo("App-V Remove failed: " + ex.Message);
					}
				}
			}
			catch (ClientException ex)
			{
				if (ex.HResult == SHORT_NAME_CREATION_DISABLED)
				{
					_logManager.WriteInfo("App-V Remove failed: Short file name creation (8dot3) is disabled.");
				}
				else
				{
					_logManager.WriteInfo("App-V Remove failed: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Returns a list of App-V Applications (apps inside of app-v packages)
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual List<AppvClientApplicationImpl> GetApplications(bool all = false)
		{
			if (!AppVClientIsHealthy())
			{
				return new List<AppvClientApplicationImpl>();
			}

			try
			{
				// Flag 1 when all is true, 0 otherwise; any failure returns an empty list, never
				// null.
				return AppvClientApplicationImpl.GetApplications((CatalogEnumerationFlags)(all == true ? 1 : 0)).ToList();
			}
			catch (Exception ex)
			{
				_logManager.WriteInfo("App-V Get Applications failed: " + ex.Message);
				return new List<AppvClientApplicationImpl>();
			}
		}

		/// <summary>
		/// Returns a list of App-V packages (appv files)
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual List<AppvClientPackageImpl> GetPackages(bool all = false)
		{
			if (!AppVClientIsHealthy())
			{
				return new List<AppvClientPackageImpl>();
			}

			try
			{
				return AppvClientPackageImpl.GetPackages((CatalogEnumerationFlags)(all == true ? 1 : 0)).ToList();
			}
			catch (Exception ex)
			{
				_logManager.WriteInfo("App-V Get Packages failed: " + ex.Message);
				return new List<AppvClientPackageImpl>();
			}
		}

		/// <summary>
		/// Returns an App-V package object
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual AppvClientPackageImpl GetPackageImpl(Guid packageId, Guid versionId)
		{
			// Not guarded by the health check; returns null when the package cannot be resolved.
			try
			{
				return new AppvClientPackageImpl(packageId, versionId);
			}
			catch (Exception ex)
			{
				_logManager.WriteInfo("App-V Get Package object failed: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Returns an App-V package object
		/// </summary>
		[LogAttribute(Args = true)]
		public virtual AppvClientPackageImpl GetPackageImpl(string path)
		{
			try
			{
				return new AppvClientPackageImpl(path);
			}
			catch (Exception ex)
			{
				_logManager.WriteInfo("App-V Get Package object failed: " + ex.Message);
			}
			return null;
		}
	}
}
