/*
 * Declares the contract AppVUtil implements for App-V health checks and package operations. It
 * also declares the COM interop interface and flag enum that AppVUtil uses to query and switch the
 * App-V client's enabled state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.AppV.AppvClientFacade;

namespace BrisaTec.ProfileUnity.Client.Module.AppVModule
{

	/// <summary>
	/// Lets callers depend on App-V operations without the concrete COM-backed class; when a call
	/// goes through this interface, the default parameter values declared here are the ones
	/// applied.
	/// </summary>
	public interface IAppVUtil
	{
		AppvClientPackageImpl AddPackage(string path, string policy = "<DEFAULT>");
		bool AppVClientIsHealthy();
		void DisableAppV();
		void EnableAppV();
		List<AppvClientApplicationImpl> GetApplications(bool all = false);
		AppvClientPackageImpl GetPackageImpl(Guid packageId, Guid versionId);
		AppvClientPackageImpl GetPackageImpl(string path);
		List<AppvClientPackageImpl> GetPackages(bool all = false);
		ServiceControllerStatus GetStatus(string serviceName);
		bool IsEnabled();
		bool IsInstalled(string serviceName);
		bool IsRebootRequired();
		bool LibraryExists();
		void PublishPackage(AppvClientPackageImpl clientImpl, PublishScope scope = PublishScope.Local);
		void RemovePackage(Guid packageId, Guid versionId);
		void RemovePackage(string path);
		void UnPublishPackage(AppvClientPackageImpl clientImpl, PublishScope scope = PublishScope.Local, bool forceStop = true);
	}


	/// <summary>
	/// https://docs.microsoft.com/en-us/windows/win32/appv/appmanagementconfiguration
	/// </summary>

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("2B478ABB-F15E-4D52-9EA7-48D702B6C20E")]
	[TypeIdentifier]
	public interface IAppManagementConfiguration
	{
		/// <summary>
		/// The interface derives from IUnknown, so members are bound by their declaration order in
		/// the vtable; reordering or inserting methods would call the wrong native entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Enable(
			[In] AppmanServiceConfiguration configFlags);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Disable();


		/// <summary>
		/// The native method returns its answer through the out parameter; AppVUtil calls it once
		/// in its constructor, so an unavailable App-V shows up there as a COMException.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void IsEnabled(
			[Out] out bool retval);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void IsRebootRequired(
			[Out] out bool retval);
	}

	[TypeIdentifier("34DF5B83-D901-4A06-80DF-66E7523A492E", "AppManagementConfiguration.AppmanServiceConfiguration")]
	public enum AppmanServiceConfiguration
	{
		/// <summary>
		/// AppVUtil passes None to Enable, so it requests neither starting the service nor
		/// registering inbox templates.
		/// </summary>
		AppmanServiceConfig_None = 0,
		AppmanServiceConfig_StartService = 1,
		AppmanServiceConfig_RegisterInboxTemplates = 2
	}
}
