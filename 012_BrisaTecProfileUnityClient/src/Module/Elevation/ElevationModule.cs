/*
 * Rewrites the elevation service's live XML configuration at logon and restores it at logoff. At
 * logon, only the elevation items whose filter passes are translated into a new configuration. Log
 * settings and the active-monitor flag are carried over from the current live file, and the data
 * path is set from the app paths. The default file's whitelist and blacklist entries are then
 * appended, and the result is written back over the live file. At logoff, the default file is
 * copied over the live file unless the Remote Desktop Services role is installed. Work in both
 * phases runs inside the module error handler under the PrivilegeElevation module.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Elevation
{
    internal class ElevationModule : IElevationModule
    {
        private readonly IAppPaths _appPaths;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IBrisatecElevationServiceSerializer _brisatecElevationServiceSerializer;
        private readonly IBrisatecElevationServiceTranslator _brisatecElevationServiceTranslator;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IComputerInfo _computerInfo;

        public ElevationModule(ILogManager logManager, IFilterModule filterModule,
            IBrisatecElevationServiceTranslator brisatecElevationServiceTranslator,
            IBrisatecElevationServiceSerializer brisatecElevationServiceSerializer, IAppPaths appPaths,
            IModuleErrorHandler moduleErrorHandler, IComputerInfo computerInfo)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _brisatecElevationServiceTranslator = brisatecElevationServiceTranslator;
            _brisatecElevationServiceSerializer = brisatecElevationServiceSerializer;
            _appPaths = appPaths;
            _moduleErrorHandler = moduleErrorHandler;
            _computerInfo = computerInfo;
        }

        /// <summary>
        /// Filters are evaluated here, stopping at the first one that passes, and then again for
        /// every item in ProcessLogon.
        /// </summary>
        public virtual void Logon(IList<PrivilegeElevation> privilegeElevations)
        {
            if (ShouldLogonBePerformed(privilegeElevations))
            {
                ProcessLogon(privilegeElevations);
            }
        }

        /// <summary>
        /// Logoff checks no filters, so the default file is restored whenever the list is
        /// non-empty, even if no item applied at logon.
        /// </summary>
        public virtual void Logoff(IList<PrivilegeElevation> privilegeElevations)
        {
            if (ShouldLogoffBePerformed(privilegeElevations))
            {
                ProcessLogoff(privilegeElevations);
            }
        }

        /// <summary>
        /// Returns false for an empty list, so Logon then does nothing.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<PrivilegeElevation> privilegeElevations)
        {
            return privilegeElevations.Any(x => _filterModule.Process(x.Filter));
        }

        private bool ShouldLogoffBePerformed(IEnumerable<PrivilegeElevation> privilegeElevations)
        {
            return privilegeElevations.Count() > 0;
        }

        /// <summary>
        /// The start and end info messages sit outside the error handler, so both are logged even
        /// when the wrapped work fails.
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogon(IList<PrivilegeElevation> privilegeElevations)
        {
            _logManager.WriteInfo("ElevationModule.ProcessLogon start");

            _moduleErrorHandler.Handle(Model.Module.PrivilegeElevation, () =>
            {
                // Keeps only the items whose filter passes, in their original order. For example,
                // three items whose filters give true, false and true leave two items.
                var privilegeElevations2 = new List<PrivilegeElevation>();
                foreach (var item in privilegeElevations)
                {
                    _logManager.WriteDebug(item);

                    var result = _filterModule.Process(item.Filter);

                    if (!result)
                    {
                        _logManager.WriteDebug("Filter == false, will not process");
                        continue;
                    }

                    privilegeElevations2.Add(item);
                }

                // Leaves the live file untouched when no item passes its filter.
                if (privilegeElevations2.Count == 0)
                {
                    _logManager.WriteDebug("no filter true elevation items, will not process");
                    return;
                }

                var source = _brisatecElevationServiceTranslator.TranslateToXml(privilegeElevations2);
                source.Version = "1.0";

                var brisatecElevationServiceXmlPath = _appPaths.BrisatecElevationServiceXml;
                // The current live file is read before it is replaced so that its log path, log
                // level and active-monitor setting survive the rewrite. Any exception from this
                // read or these copies goes to the error handler.
                var currentBrisatecElevationServiceXml = _brisatecElevationServiceSerializer.Deserialize(brisatecElevationServiceXmlPath);
                source.Log.Path = currentBrisatecElevationServiceXml.Log.Path;
                source.Log.Level = currentBrisatecElevationServiceXml.Log.Level;
                source.ActiveMonitor.Enabled = currentBrisatecElevationServiceXml.ActiveMonitor.Enabled;
                // The data path always comes from the app paths and is never taken from the
                // current file.
                source.Data.Path = _appPaths.ElevationDataPath;

                var defaultBrisatecElevationServiceXml = _appPaths.DefaultBrisatecElevationServiceXml;
                // The default entries are appended after the translated ones, so in the written
                // lists the translated entries come first.
                var brisatecElevationServiceXml = _brisatecElevationServiceSerializer.Deserialize(defaultBrisatecElevationServiceXml);
                source.Policy.WhiteList.AddRange(brisatecElevationServiceXml.Policy.WhiteList);
                source.Policy.BlackList.AddRange(brisatecElevationServiceXml.Policy.BlackList);

                var path = _appPaths.BrisatecElevationServiceXml;
                // Overwrites the live file that was read earlier, so the file at
                // BrisatecElevationServiceXml is both input and output.
                _brisatecElevationServiceSerializer.Serialize(source, path);
            });

            _logManager.WriteInfo("ElevationModule.ProcessLogon end");
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogoff(IList<PrivilegeElevation> privilegeElevations)
        {
            _logManager.WriteInfo("ElevationModule.ProcessLogoff start");

            _moduleErrorHandler.Handle(Model.Module.PrivilegeElevation, () =>
            {
                // This repeats the check done in ShouldLogoffBePerformed. It only matters when
                // ProcessLogoff is reached some other way, since it is protected virtual.
                if (privilegeElevations.Count == 0)
                {
                    _logManager.WriteDebug("no elevation items, will not process");
                    return;
                }

                // When the Remote Desktop Services role is installed, the live file keeps whatever
                // logon last wrote.
                if (_computerInfo.IsRemoteDesktopServicesRoleInstalled)
                {
                    _logManager.WriteDebug("IsRemoteDesktopServicesRoleInstalled is true, will not process");
                    return;
                }

                _logManager.WriteDebug(
                    $"copying '{_appPaths.DefaultBrisatecElevationServiceXml}' to '{_appPaths.BrisatecElevationServiceXml}'");
                // The true argument lets the copy replace an existing live file. This puts the
                // default configuration back in place of the one generated at logon.
                File.Copy(_appPaths.DefaultBrisatecElevationServiceXml, _appPaths.BrisatecElevationServiceXml, true);
            });

            _logManager.WriteInfo("ElevationModule.ProcessLogoff end");
        }
    }
}
