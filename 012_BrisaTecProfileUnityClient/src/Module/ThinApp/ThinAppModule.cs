/*
 * Runs ThinApp entries at logon. Logon checks whether any entry is in scope or may need removal.
 * ProcessLogon then prepares the rsync tool folder and fstab, turns out-of-scope Network or Sync
 * entries into Remove entries, and handles each entry in package order. For each entry it checks
 * the filter, finds the package's executables and .dat files, and then registers each executable
 * from the network, syncs it to a local cache and registers it there, or unregisters it and
 * deletes its cached copies. _rsyncToolsDir is set by the list-level ProcessLogon and read by the
 * sync path, so syncing needs that call first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Module.Inventory;
using BrisaTec.ProfileUnity.Client.Module.Shortcuts;

namespace BrisaTec.ProfileUnity.Client.Module.ThinApp
{
    class ThinAppModule : IThinAppModule
    {
        #region Constructors

        public ThinAppModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, IRegistryManager regManager, ICommandLineManager cmdManager, IAppPaths appPaths)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _moduleErrorHandler = moduleErrorHandler;
            _regManager = regManager;
            _cmdManager = cmdManager;
            _appPaths = appPaths;
        }

        #endregion

        #region Implementation of IThinAppModule

        /// <summary>
        /// Nothing is done unless ShouldLogonBePerformed finds work. The list-level pass runs under
        /// the module error handler tagged with the ThinApp module, and each entry is wrapped again
        /// in its own Handle call inside it.
        /// </summary>
        public virtual void Logon(IList<Client.Common.Model.ThinApp> thinapps)
        {
            if (ShouldLogonBePerformed(thinapps))
            {
                _moduleErrorHandler.Handle(Model.Module.ThinApp, () => ProcessLogon(thinapps));
            }
        }

        /// <summary>
        /// The entries are only used for the filter check; ProcessLogoff takes no arguments and
        /// receives none of them.
        /// </summary>
        public virtual void Logoff(IList<Client.Common.Model.ThinApp> thinapps)
        {
            if (ShouldLogoffBePerformed(thinapps))
            {
                _moduleErrorHandler.Handle(Model.Module.ThinApp, ProcessLogoff);
            }
        }

        #endregion

        #region Methods (Private)

        /// <summary>
        /// Returns true at the first entry whose filter passes ProcessTriggerLogoffAware, or that
        /// is Network or Sync with RemoveWhenOutOfScope set. The latter must trigger a pass even
        /// when its filter fails, because ProcessLogon turns such entries into removals. An empty
        /// list gives false.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<Client.Common.Model.ThinApp> thinApps)
        {
            foreach (var app in thinApps)
            {
                if (_filterModule.ProcessTriggerLogoffAware(app.Filter))
                {
                    return true;
                }

                if (app.Action == ThinAppActionType.Network || app.Action == ThinAppActionType.Sync)
                {
                    if (app.RemoveWhenOutOfScope)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when Process accepts the filter of any entry; an empty list gives false.
        /// </summary>
        private bool ShouldLogoffBePerformed(IEnumerable<Client.Common.Model.ThinApp> thinApps)
        {
            return thinApps.Any(x => _filterModule.Process(x.Filter));
        }

        #endregion

        #region Methods

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<Client.Common.Model.ThinApp> thinapps)
        {
            // ThinAppSync copies thinreg into this folder and runs rsync.exe from it, so it has to
            // be set before any entry is processed.
            _rsyncToolsDir = _appPaths.RsyncToolsPath;
            _logManager.WriteDebug("_rsyncToolsDir: " + _rsyncToolsDir);

            // The fstab is rewritten before the loop so it exists before the first rsync call;
            // ReadFstab's result only feeds the debug log.
            ThinAppUtils.BuildFstab(_rsyncToolsDir, _logManager);
            _logManager.WriteDebug("fstab content: " + ThinAppUtils.ReadFstab(_rsyncToolsDir));

            // Entries are grouped by Package and, within a package, ordered by the numeric Action
            // value, highest first. ToList fixes that order before the loop, which changes Action
            // on some entries.
            foreach (var app in thinapps.OrderBy(x => x.Package).ThenByDescending(x => x.Action).ToList())
            {
                if (app.Action == ThinAppActionType.Network || app.Action == ThinAppActionType.Sync)
                {
                    // This edits the caller's objects. Example: a Sync entry with
                    // RemoveWhenOutOfScope whose filter fails becomes Remove with a null filter,
                    // so ProcessLogon(app) skips its filter check and unregisters the package.
                    if (app.RemoveWhenOutOfScope && !_filterModule.Process(app.Filter))
                    {
                        _logManager.WriteDebug(string.Format("Action: {0}, RemoveWhenOutOfScope: true, Filter: false. -> changing action to remove, nulling filter", app.Action));
                        app.Action = ThinAppActionType.Remove;
                        app.Filter = null;
                    }
                }
                

                _moduleErrorHandler.Handle(Model.Module.ThinApp, () => ProcessLogon(app));
            }
        }

        [LogAttribute(Level = MessageLevel.Info)]
        protected virtual void ProcessLogoff()
        {
        }

        [LogAttribute]
        protected virtual void ProcessLogon(Client.Common.Model.ThinApp thinApp)
        {
            //If filter is null we evaluate to true and process profile, if we have filter defined By User we need
            //filter.Process to return true.
            if (thinApp.Filter != null && !_filterModule.Process(thinApp.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }
            ProcessThinApp(thinApp);
        }

        /// <summary>
        /// Skips the entry when the thinreg path doesn't exist. Network and Sync record each
        /// executable in the inventory before registering it; Remove does not, and any other Action
        /// does nothing for the found files. A missing package folder makes FindThinAppPackages
        /// throw, and that exception leaves this method.
        /// </summary>
        [LogAttribute]
        protected virtual void ProcessThinApp(Client.Common.Model.ThinApp thinApp)
        {
            _logManager.WriteDebug(thinApp);

            if (!System.IO.File.Exists(thinApp.ThinRegLocation))
            {
                _logManager.WriteDebug("ThinRegLocation: " + thinApp.ThinRegLocation + " does not exist, skipping");
                return;
            }

            // A Package naming an existing file yields that file plus a same-named .dat beside it;
            // otherwise it yields every .exe except thinreg.exe and every .dat in the Package's
            // directory.
            ThinAppUtils.FindThinAppPackages(thinApp.Package, out var found_exes, out var found_dats);
            ThinAppUtils.LogThinAppPackages(_logManager, found_exes, found_dats);
            foreach (var found_exe in found_exes)
            {
                var exe = found_exe;

                switch (thinApp.Action)
                {
                    case ThinAppActionType.Network:
                        InventoryModule.AddThinApp(exe, _logManager);
                        ThinAppNetwork(thinApp.ThinRegLocation, exe, thinApp.KeepUnauthorized, thinApp.DoNotRegister, thinApp.CreateShortcutsAndRegistryKeys, thinApp.DelayRefresh,
                            thinApp.RegisterAsync);
                        break;
                    case ThinAppActionType.Sync:
                        InventoryModule.AddThinApp(exe, _logManager);
                        // 0 means rsync gets no --bwlimit. Example: LimitBandwidth with 2 Mbps
                        // gives 250, passed to rsync as kilobytes per second.
                        var bandwidthLimit = 0;
                        if (thinApp.LimitBandwidth)
                        {
                            bandwidthLimit = ThinAppUtils.SyncBandwidthHelper(thinApp.BandwidthLimit, thinApp.BandwidthSize, _logManager);
                        }
                        ThinAppSync(thinApp.ThinRegLocation, exe, found_dats, thinApp.KeepUnauthorized, thinApp.DoNotRegister, thinApp.CreateShortcutsAndRegistryKeys, thinApp.DelayRefresh,
                            thinApp.RegisterAsync, bandwidthLimit);
                        break;
                    case ThinAppActionType.Remove:
                        ThinAppRemove(thinApp.ThinRegLocation, exe, found_dats, thinApp.DelayRefresh, thinApp.RegisterAsync);
                        break;
                }
            }
        }

        /// <summary>
        /// Registers one executable with thinreg: /q first, then the optional flags in fixed order,
        /// then the quoted executable path. Example: keepUnAuth and noDesktopRefresh give /q /k
        /// /nodesktoprefresh "\\srv\apps\App.exe". With async set, thinreg is started through
        /// RunAsync; otherwise RunAndLogOutput is used. If either file is missing, a warning is
        /// logged and nothing runs.
        /// </summary>
        [LogAttribute(Args = true)]
        protected virtual void ThinAppNetwork(string thinRegExe, string thinAppExe, bool keepUnAuth, bool noAddRemovePrograms, bool recreateShortcutsAndRegistryKeys, bool noDesktopRefresh, bool async)
        {
            if (!System.IO.File.Exists(thinRegExe))
            {
                _logManager.WriteWarning("thinRegExe: " + thinRegExe + " does not exist, skipping");
                return;
            }
            if (!System.IO.File.Exists(thinAppExe))
            {
                _logManager.WriteWarning("thinAppExe: " + thinAppExe + " does not exist, skipping");
                return;
            }

            var cmdArgs = "/q";
            if (keepUnAuth)
                cmdArgs += " /k";
            if (noAddRemovePrograms)
                cmdArgs += " /noarp";
            if (recreateShortcutsAndRegistryKeys)
                cmdArgs += " /r";
            if (noDesktopRefresh)
                cmdArgs += " /nodesktoprefresh";

            cmdArgs += " \"" + thinAppExe + "\"";

            //Is Async set true?
            if (async)
            {
                _cmdManager.RunAsync(thinRegExe, cmdArgs);
            }
            else
            {
                _cmdManager.RunAndLogOutput(thinRegExe, cmdArgs);
            }
        }

        /// <summary>
        /// Copies thinreg into _rsyncToolsDir and the executable into the local cache, rsyncs every
        /// matching .dat, then registers the local copies through ThinAppNetwork. A copy already
        /// present is reused, not refreshed: thinreg is copied and the executable rsynced only when
        /// missing locally, while the .dat files go through rsync on every call.
        /// </summary>
        [LogAttribute(Args = true)]
        protected virtual void ThinAppSync(string thinRegExe, string thinAppExe, List<string> thinAppDats, bool keepUnAuth, bool noAddRemovePrograms, bool recreateShortcutsAndRegistryKeys, bool noDesktopRefresh, bool async, int bandWidthLimit)
        {
            if (!System.IO.File.Exists(thinRegExe))
            {
                _logManager.WriteWarning("thinRegExe: " + thinRegExe + " does not exist, skipping");
                return;
            }
            if (!System.IO.File.Exists(thinAppExe))
            {
                _logManager.WriteWarning("thinAppExe: " + thinAppExe + " does not exist, skipping");
                return;
            }

            // create the localCache directory

            var localCache = ThinAppUtils.ThinAppLocalCacheDirectory(_regManager);

            if (!System.IO.Directory.Exists(localCache))
            {
                System.IO.Directory.CreateDirectory(localCache);
            }
            _logManager.WriteDebug("localCache: " + localCache);

            // Needs _rsyncToolsDir from ProcessLogon(list); while it is empty, Path.Combine yields
            // the bare file name, relative to the working directory. Example:
            // \\srv\apps\thinreg.exe becomes <tools dir>\thinreg.exe.
            var localThinRegExe = ThinAppUtils.SwapParentDirectory(thinRegExe, _rsyncToolsDir);
            if (!System.IO.File.Exists(localThinRegExe))
            {
                System.IO.File.Copy(thinRegExe, localThinRegExe);
                if (!System.IO.File.Exists(localThinRegExe))
                {
                    _logManager.WriteWarning("WARNING localThinRegExe: " + localThinRegExe + " MISSING!");
                }
            }

            var localThinAppExe = ThinAppUtils.SwapParentDirectory(thinAppExe, localCache);
            if (!System.IO.File.Exists(localThinAppExe))
            {
                var cygThinAppSrc = ThinAppUtils.GetCygPath(thinAppExe, _logManager);
                var cygThinAppDest = ThinAppUtils.GetCygPath(localCache, _logManager);

                _logManager.WriteDebug("cygThinAppSrc=" + cygThinAppSrc);
                _logManager.WriteDebug("cygThinAppDest=" + cygThinAppDest);

                ThinAppUtils.RunRsync(bandWidthLimit, cygThinAppSrc, cygThinAppDest, _rsyncToolsDir, _cmdManager);

                // Only logged; ThinAppNetwork below checks both local files again and skips
                // registration if one is missing.
                if (!System.IO.File.Exists(localThinAppExe))
                {
                    _logManager.WriteWarning("WARNING localThinAppExe: " + localThinAppExe + " MISSING!");
                }
            }

            // when syncing - explicitly find all of the thinstall dats to match the package
            // otherwise future changes to the thinapp folder server side could break an existing client configuration

            foreach (var thinappDat in thinAppDats)
            {
                var cygThinappDatSrc = ThinAppUtils.GetCygPath(thinappDat, _logManager);
                var cygThinappDatDest = ThinAppUtils.GetCygPath(localCache, _logManager);

                _logManager.WriteDebug("cygThinappDatSrc=" + cygThinappDatSrc);
                _logManager.WriteDebug("cygThinappDatDest=" + cygThinappDatDest);

                ThinAppUtils.RunRsync(bandWidthLimit, cygThinappDatSrc, cygThinappDatDest, _rsyncToolsDir, _cmdManager);
            }

            ThinAppNetwork(localThinRegExe, localThinAppExe, keepUnAuth, noAddRemovePrograms, recreateShortcutsAndRegistryKeys, noDesktopRefresh, async);
        }

        /// <summary>
        /// Unregisters with thinreg's /u. The network thinreg and executable must both exist even
        /// when a cached copy is used. When a cached copy is present, it is the one unregistered,
        /// and afterwards it and every cached .dat with a matching file name are deleted.
        /// </summary>
        [LogAttribute(Args = true)]
        protected virtual void ThinAppRemove(string thinRegExe, string thinAppExe, List<string> thinAppDats, bool noDesktopRefresh, bool async)
        {
            if (!System.IO.File.Exists(thinRegExe))
            {
                _logManager.WriteWarning("thinRegExe: " + thinRegExe + " does not exist, skipping");
                return;
            }
            if (!System.IO.File.Exists(thinAppExe))
            {
                _logManager.WriteWarning("thinAppExe: " + thinAppExe + " does not exist, skipping");
                return;
            }

            var localCache = ThinAppUtils.ThinAppLocalCacheDirectory(_regManager);

            // Example: \\srv\apps\App.exe maps to <cache>\App.exe, the same path ThinAppSync syncs
            // to.
            var localThinAppExe = ThinAppUtils.SwapParentDirectory(thinAppExe, localCache);
            var localThinAppExeExists = System.IO.File.Exists(localThinAppExe);

            _logManager.WriteDebug("localThinAppExe       : " + localThinAppExe);
            _logManager.WriteDebug(string.Format("localThinAppExeExists : {0}", localThinAppExeExists));

            var cmdArgs = "/q /u";
            if (noDesktopRefresh)
                cmdArgs += " /nodesktoprefresh";

            if (localThinAppExeExists)
                cmdArgs += " \"" + localThinAppExe + "\"";
            else
                cmdArgs += " \"" + thinAppExe + "\"";

            if (async && !localThinAppExeExists)
            {
                _cmdManager.RunAsync(thinRegExe, cmdArgs);
            }
            else
            {
                _cmdManager.RunAndLogOutput(thinRegExe, cmdArgs);
            }

            // A cached copy is unregistered synchronously, so the deletion waits for thinreg.
            if (localThinAppExeExists)
            {
                _logManager.WriteDebug("deleting localThinAppExe");
                PinTaskUtils.DeleteFile(localThinAppExe);

                foreach (var thinappDat in thinAppDats)
                {
                    var localThinappDat = ThinAppUtils.SwapParentDirectory(thinappDat, localCache);
                    var localThinappDatExists = System.IO.File.Exists(localThinappDat);
                    _logManager.WriteDebug("localThinAppDat       : " + localThinappDat);
                    _logManager.WriteDebug(string.Format("localThinAppDatExists : {0}", localThinappDatExists));

                    if (localThinappDatExists)
                    {
                        _logManager.WriteDebug("deleting localThinAppDat");
                        PinTaskUtils.DeleteFile(localThinappDat);
                    }
                }
            }
        }
        #endregion

        #region Fields

        private readonly ICommandLineManager _cmdManager;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IRegistryManager _regManager;
        private readonly IAppPaths _appPaths;

        /// <summary>
        /// Empty until ProcessLogon(list) sets it; read by ThinAppSync.
        /// </summary>
        private string _rsyncToolsDir = string.Empty;

        #endregion
    }
}
