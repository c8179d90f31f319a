/*
 * Turns the FlexApp packages reported by the resolved IFlexAppDiaModule_Latest into what the
 * systray shows: display objects with icon, name, progress and cache mode, raw package lists,
 * name-to-progress pairs, and lookups by package id. The module and the log manager are pulled
 * lazily from App.ServiceProvider into static fields, so every instance shares them. Every query
 * method except the id lookup asks the module afresh on each call. Each step logs the same message
 * twice, once to the lw.log Log and once to the resolved log manager.
 */
using BrisaTec.ProfileUnity.Client.FlexApp.Systray.Model;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using lw.log;

namespace BrisaTec.ProfileUnity.Client.FlexApp.Systray.DataAccess
{
    public class FlexAppObjectRepository
    {
        /// <summary>
        /// Static, so one resolved module serves all instances; the ??= in the property retries
        /// resolution on each access while the provider or registration still yields null.
        /// </summary>
        private static IFlexAppDiaModule_Latest? _flexAppDiaModule_Latest;
        private static IFlexAppDiaModule_Latest? FlexAppDiaModule_Latest => _flexAppDiaModule_Latest ??= App.ServiceProvider?.GetService<IFlexAppDiaModule_Latest>();

        /// <summary>
        /// Exposes the LogManager interface for use.
        /// </summary>
        private static BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager? _logManager;
        private static BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager? LogManager => _logManager ??= App.ServiceProvider?.GetService<BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager>();

        /// <summary>
        /// Filled on the first read that gets a non-null result and never refreshed, so
        /// GetPackageByUuid sees the package set as it stood then, unlike the other methods, which
        /// query the module on every call.
        /// </summary>
        private static IEnumerable<PuncPackage>? _puncPackageCache;
        public static IEnumerable<PuncPackage>? PuncPackageCache
        {
            get
            {
                if (_puncPackageCache == null)
                {
                    _puncPackageCache = FlexAppDiaModule_Latest?.GetPackagesInstalledForAnyone();
                }

                return _puncPackageCache;
            }
        }
  
        /// <summary>
        /// Sets the shared lw.log Log settings each time an instance is created; the relative .\log
        /// path resolves against the process working directory.
        /// </summary>
        public FlexAppObjectRepository()
        {
            Log.LogSubName = "LW-Systray-DataAccess.exe.log";
            Log.LogLevel = LogLevel.LogDebug;
            Log.LogPath = @".\log";
        }

        public IEnumerable<FlexAppObject> GetFlexAppObjects()
        {
            Log.Debug($"Running FlexAppObjectRepository.GetFlexAppObjects");
            LogManager?.WriteDebug("Running FlexAppObjectRepository.GetFlexAppObjects");

            var installedPackages = FlexAppDiaModule_Latest?.GetPackagesInstalledForAnyone();
            Log.Debug($"SysTray App GetFlexAppObjects: _flexAppDiaModule null: {FlexAppDiaModule_Latest == null}");
            LogManager?.WriteDebug($"SysTray App GetFlexAppObjects: _flexAppDiaModule null: {FlexAppDiaModule_Latest == null}");

            Log.Debug($"SysTray App GetFlexAppObjects: Count {installedPackages?.Count()}");
            LogManager?.WriteDebug($"SysTray App GetFlexAppObjects: Count {installedPackages?.Count()}");

            var list = new List<FlexAppObject>();

            // When the module can't be resolved or returns null, the loop is skipped and the
            // caller gets an empty list rather than null.
            if (installedPackages != null)
            {
                foreach (var package in installedPackages)
                {
                    Log.Debug( $"Add package {package.PackageXml.DisplayName} {package.IcoFileLocal} {package.IcoFileRemote}");
                    LogManager?.WriteDebug($"Add package {package.PackageXml.DisplayName} {package.IcoFileLocal} {package.IcoFileRemote}");
                    // Each package becomes one FlexAppObject built from its local icon path and
                    // display name, and it keeps the package itself for later use.
                    list.Add(new FlexAppObject(package.IcoFileLocal, package.PackageXml.DisplayName)
                    {
                        Percentage = package.ProgressPercent,
                        LocalCacheEnabled = package.UseCacheMode,
                        PuncPackage = package,
                    });
                }
            }

            return list;
        }

        public IEnumerable<PuncPackage> GetPackagesInstalledForAnyone()
        {
            Log.Debug($"SysTray App GetPackagesInstalledForAnyone: _flexAppDiaModule null: {FlexAppDiaModule_Latest == null}");
            LogManager?.WriteDebug($"SysTray App GetPackagesInstalledForAnyone: _flexAppDiaModule null: {FlexAppDiaModule_Latest == null}");

            var installedPackages = FlexAppDiaModule_Latest?.GetPackagesInstalledForAnyone();
            Log.Debug($"SysTray App GetPackagesInstalledForAnyone: installedPackages null/count: {installedPackages == null} {installedPackages?.Count}");
            LogManager?.WriteDebug($"SysTray App GetPackagesInstalledForAnyone: installedPackages null/count: {installedPackages == null} {installedPackages?.Count}");

            // Callers get an empty collection from new() rather than null when the module is
            // missing or reports nothing.
            return installedPackages ?? new();
        }

        public IEnumerable<KeyValuePair<string, double>> GetFlexAppObjectStatus()
        {
            Log.Debug($"SysTray App GetFlexAppObjectStatus: _flexAppDiaModule null: {FlexAppDiaModule_Latest == null}");
            LogManager?.WriteDebug($"SysTray App GetFlexAppObjectStatus: _flexAppDiaModule null: {FlexAppDiaModule_Latest == null}");

            var installedPackages = FlexAppDiaModule_Latest?.GetPackagesInstalledForAnyone();
            Log.Debug($"SysTray App GetFlexAppObjectStatus: installedPackages null/count: {installedPackages == null} {installedPackages?.Count}");
            LogManager?.WriteDebug($"SysTray App GetFlexAppObjectStatus: installedPackages null/count: {installedPackages == null} {installedPackages?.Count}");

            if (installedPackages != null)
            {
                // Select is deferred, so names and percentages are read only when the caller
                // enumerates. For example, a package named Word at 40 percent yields the pair
                // (Word, 40). Packages with the same display name give repeated keys, since the
                // result is a sequence and not a dictionary.
                return installedPackages.Select(x => new KeyValuePair<string, double>(x.PackageXml.DisplayName, x.ProgressPercent));
            }

            return new List<KeyValuePair<string, double>>();
        }

        public IEnumerable<PuncPackage> GetPackageByUuid(Guid uuid)
        {
            // Filters the cached set lazily, so the result may hold zero, one or several packages
            // with that uuid.
            return PuncPackageCache!.Where(x => x.PackageXml.Uuid == uuid);
        }
    }
}
