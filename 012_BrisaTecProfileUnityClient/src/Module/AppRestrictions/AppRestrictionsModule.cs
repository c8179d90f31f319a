/*
 * Hides applications from the current Windows session at logon and shows them again at logoff,
 * using the container service to cloak and decloak paths and registry keys. Logon picks the
 * restrictions whose filter passes and that have HideApplication set. For each one it cloaks
 * matching shortcuts, the target path and the program's Uninstall registry keys. Logoff deletes a
 * per-user .pol file if one exists, decloaks the same paths and keys, and then decloaks the whole
 * session. Each unit of work runs inside the module error handler, and the cloak helpers log a
 * failure and rethrow it. The XML types at the end describe a configuration with a version, a
 * policy kind, and a whitelist and blacklist of path match rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Model;

using Microsoft.Win32;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.AppRestrictions
{
    internal class AppRestrictionsModule : IAppRestrictionsModule
    {
        private readonly IAppPaths _appPaths;
        private readonly IComputerInfo _computerInfo;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPolFileSecurityManager _polFileSecurityManager;
        private readonly IRegistryManager _registryManager;
        private readonly IServiceManager _serviceManager;
        private readonly IFlexAppDiaShortcutManager _flexAppDiaShortcutManager;
        private readonly Shortcuts.V2.IShortcutModuleV2 _shortcutModuleV2;

        public AppRestrictionsModule(
            ILogManager logManager,
            IComputerInfo computerInfo,
            IFilterModule filterModule,
            IAppPaths appPaths,
            IServiceManager serviceManager,
            IModuleErrorHandler moduleErrorHandler,
            IBrisatecContainerService brisatecContainerService,
            IPolFileSecurityManager polFileSecurityManager,
            IRegistryManager registryManager,
            IFlexAppDiaShortcutManager flexAppDiaShortcutManager,
            Shortcuts.V2.IShortcutModuleV2 shortcutModuleV2
        )
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _computerInfo = computerInfo;
            _appPaths = appPaths;
            _serviceManager = serviceManager;
            _moduleErrorHandler = moduleErrorHandler;
            _brisatecContainerService = brisatecContainerService;
            _polFileSecurityManager = polFileSecurityManager;
            _registryManager = registryManager;
            _flexAppDiaShortcutManager = flexAppDiaShortcutManager;
            _shortcutModuleV2 = shortcutModuleV2;
        }

        /// <summary>
        /// The two checks are independent, so both actions can run in one logon.
        /// </summary>
        public virtual void Logon(IList<ApplicationRestriction> appRestrictions)
        {
            if (ShouldLogonBePerformed(appRestrictions))
                ProcessLogon(appRestrictions);
            if (ShouldLogonHideApplicationBePerformed(appRestrictions))
                ProcessLogonHideApplications(appRestrictions);
        }

        /// <summary>
        /// The .pol file cleanup depends only on whether the file exists, not on the restriction
        /// list. Hiding cleanup depends on the filters, which are evaluated again at logoff.
        /// </summary>
        public virtual void Logoff(IList<ApplicationRestriction> appRestrictions)
        {
            if (ShouldLogoffBePerformed())
                ProcessLogoff();
            if (ShouldLogoffHideApplicationBePerformed(appRestrictions))
                ProcessLogoffHideApplications(appRestrictions);
        }

        private bool ShouldLogonBePerformed(IEnumerable<ApplicationRestriction> appRestrictions)
        {
            // True as soon as one restriction's filter passes. An empty list gives false.
            return appRestrictions.Any(x => _filterModule.Process(x.Filter));
        }

        private bool ShouldLogonHideApplicationBePerformed(IEnumerable<ApplicationRestriction> appRestrictions)
        {
            return appRestrictions.Any(x => _filterModule.Process(x.Filter) && x.HideApplication);
        }

        private bool ShouldLogoffBePerformed()
        {
            // Uses the same user-name and SID path that ProcessLogoff deletes.
            return File.Exists(BuildPolFileNameAndPath());
        }

        private bool ShouldLogoffHideApplicationBePerformed(IEnumerable<ApplicationRestriction> appRestrictions)
        {
            return appRestrictions.Any(x => _filterModule.Process(x.Filter) && x.HideApplication);
        }


        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogon(IList<ApplicationRestriction> appRestrictions)
        {
            _moduleErrorHandler.Handle(Model.Module.AppRestrictions, () =>
            {
            });
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogonHideApplications(IList<ApplicationRestriction> appRestrictions)
        {
            // Filters are evaluated again here, once per restriction, after the Should check
            // already ran them.
            var filteredApplicationRestrictions = FilterToHideApplications(appRestrictions);
            if (filteredApplicationRestrictions?.Count == 0)
            {
                _logManager.WriteInfo("AppRestrictionModule.ProcessLogonHideApplications filteredApplicationRestrictions.Count = 0, done", new object[] { });
                return;
            }
            // Each restriction gets its own Handle call tagged with the AppRestrictions module, so
            // errors are reported per restriction.
            foreach (var appRestriction in filteredApplicationRestrictions)
            {
                _moduleErrorHandler.Handle(Model.Module.AppRestrictions, () =>
                {
                    ProcessLogonHideApplication(appRestriction);
                });
            }
        }

        [Log(Level = MessageLevel.Info, Args = true)]
        protected virtual void ProcessLogonHideApplication(ApplicationRestriction appRestriction)
        {
            // Cloaking is scoped to the Windows session of the running process, and logoff uses
            // the same session id to undo it.
            var sessionId = Process.GetCurrentProcess().SessionId;

            // Order: shortcuts whose target matches Value, then the Value path itself, then the
            // uninstall registry keys.
            CloakShortcuts(appRestriction.Value, sessionId);

            CloakPath(appRestriction.Value, false, sessionId);

            if (!string.IsNullOrEmpty(appRestriction.ProgramsAndFeaturesName))
            {
                // For example, the name "App1" yields the native Uninstall\App1 key and the
                // Wow6432Node\...\Uninstall\App1 key. Only the keys that exist are cloaked.
                var keys = GetKeys(appRestriction.ProgramsAndFeaturesName);
                foreach (var key in keys)
                {
                    var keyExists = _registryManager.HasKey(key, RegistryView.Default);
                    _logManager.WriteDebug("key       : " + key);
                    _logManager.WriteDebug($"keyExists : {keyExists}");
                    if (keyExists)
                        CloakPath(key, true, sessionId);
                }
            }
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogoff()
        {
            _moduleErrorHandler.Handle(Model.Module.AppRestrictions, () =>
            {
                // File name is built from the environment user name and SID, see
                // BuildPolFileNameAndPath.
                var polFile = BuildPolFileNameAndPath();
                if (File.Exists(polFile))
                {
                    _logManager.WriteDebug("deleting polFile : " + polFile);
                    File.Delete(polFile);
                }
            });
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual void ProcessLogoffHideApplications(IList<ApplicationRestriction> appRestrictions)
        {
            var filteredApplicationRestrictions = FilterToHideApplications(appRestrictions);
            if (filteredApplicationRestrictions?.Count == 0)
            {
                _logManager.WriteInfo("AppRestrictionModule.ProcessLogoffHideApplications filteredApplicationRestrictions.Count = 0, done", new object[] { });
                return;
            }
            // This loop undoes the path and registry cloaking for each restriction selected by
            // FilterToHideApplications.
            foreach (var appRestriction in filteredApplicationRestrictions)
            {
                _moduleErrorHandler.Handle(Model.Module.AppRestrictions, () =>
                {
                    ProcessLogoffHideApplication(appRestriction);
                });
            }
            // Runs after the per-restriction loop in its own Handle call, and clears cloaking for
            // the whole session rather than for single paths.
            _moduleErrorHandler.Handle(Model.Module.AppRestrictions, () =>
            {
                var sessionId = Process.GetCurrentProcess().SessionId;
                DecloakSession(sessionId);
            });
        }


        [Log(Level = MessageLevel.Info, Args = true)]
        protected virtual void ProcessLogoffHideApplication(ApplicationRestriction appRestriction)
        {
            var sessionId = Process.GetCurrentProcess().SessionId;
            // Decloaks the same Value path that logon cloaked, using the same session id.
            DecloakPath(appRestriction.Value, false, sessionId);

            if (!string.IsNullOrEmpty(appRestriction.ProgramsAndFeaturesName))
            {
                // Both Uninstall key paths are passed to DecloakPath with the registry flag set.
                var keys = GetKeys(appRestriction.ProgramsAndFeaturesName);
                foreach (var key in keys)
                {
                    var keyExists = _registryManager.HasKey(key, RegistryView.Default);
                    _logManager.WriteDebug("key : " + key);
                    DecloakPath(key, true, sessionId);
                }
            }
        }

        protected virtual List<string> GetKeys(string programsAndFeaturesName)
        {
            // The second path is the Wow6432Node view, where 32-bit programs on 64-bit Windows
            // register. The name is inserted without any escaping.
            var keys = new List<string>() { $@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\{programsAndFeaturesName}", $@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{programsAndFeaturesName}" };
            return keys;
        }

        [Log(Level = MessageLevel.Info)]
        protected virtual List<ApplicationRestriction> FilterToHideApplications(IList<ApplicationRestriction> appRestrictions)
        {
            var filteredApplicationRestrictions = new List<ApplicationRestriction>();

            foreach (var x in appRestrictions)
            {
                _logManager.WriteDebug(x);
                // Because of the else-if order, the filter is checked before HideApplication, so a
                // restriction failing both is logged only as a filter failure.
                if (!_filterModule.Process(x.Filter))
                    _logManager.WriteDebug("Filter == false, will not process");
                else if (!x.HideApplication)
                    _logManager.WriteDebug("HideApplication == false, will not process");
                else
                    filteredApplicationRestrictions.Add(x);
            }

            if (filteredApplicationRestrictions.Count == 0)
                _logManager.WriteDebug("no active app restrictions, will not process");

            return filteredApplicationRestrictions;
        }

        [Log(Args = true)]
        protected virtual void CloakShortcuts(string target, int sessionId)
        {
            // Searches the shortcut folders from the shortcut module for .lnk files whose target
            // is like the given target. Each match is cloaked as a file path.
            var lnks = _flexAppDiaShortcutManager.FindLnksWithTargetLike(_shortcutModuleV2.ShortcutPaths(), target);
            if (lnks.Count == 0)
            {
                _logManager.WriteInfo("AppRestrictionModule.CloakShorts lnks.Count = 0, will not cloak", new object[] { });
                return;
            }
            foreach (var lnk in lnks)
                CloakPath(lnk, false, sessionId);
        }

        [Log(Args = true)]
        protected virtual void CloakPath(string path, bool isRegistry, int sessionId)
        {
            try
            {
                // Any exception is logged with its type and message and then rethrown, so the
                // caller's Handle wrapper still sees it.
                _brisatecContainerService.CloakPath(path, isRegistry, sessionId);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("error cloaking. " + ex.GetType().Name + " " + ex.Message);
                throw;
            }
        }

        [Log(Args = true)]
        protected virtual void DecloakPath(string path, bool isRegistry, int sessionId)
        {
            try
            {
                // Same log-and-rethrow pattern as CloakPath.
                _brisatecContainerService.DecloakPath(path, isRegistry, sessionId);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("error decloaking. " + ex.GetType().Name + " " + ex.Message);
                throw;
            }
        }

        [Log(Args = true)]
        protected virtual void DecloakSession(int sessionId)
        {
            try
            {
                // Same log-and-rethrow pattern. Callers wrap this in the module error handler.
                _brisatecContainerService.DecloakSession(sessionId);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("error decloaking session. " + ex.GetType().Name + " " + ex.Message);
                throw;
            }
        }

        private string BuildPolFileNameAndPath()
        {
            var envUserName = _computerInfo.EnvironmentUserName;
            var sid = _computerInfo.Sid;
            return Path.Combine(_appPaths.AppRestrictionDataPath, $@"{envUserName}_{sid}.pol");
        }

        private string BuildStagingFileNameAndPath()
        {
            var envUserName = _computerInfo.EnvironmentUserName;
            var sid = _computerInfo.Sid;
            return Path.Combine(_appPaths.AppRestrictionDataPath, $@"{envUserName}_{sid}.pol.bak");
        }

        private IEnumerable<ApplicationRestriction> GetDefaultWhiteListRestrictions()
        {
            return new List<ApplicationRestriction>()
            {
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.Signed, Value = "Renvetor Labs, Inc." },
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.Signed, Value = "Citrix Systems, Inc." },
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.Signed, Value = "VMware, Inc." },
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.Signed, Value = "Omnissa, LLC" },
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.Signed, Value = "Frame Platform, Inc." },
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.StartsWith, Value = _computerInfo.EnvironmentSystemRoot },
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.Hash, Value = "decacebbb5855e69f70874836c69c90a4f589ea7b13772b90c90bd3c61da0edf" },
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.Hash, Value = "dc0493429fe28136fcb177a0e77c9875cbb3b0bff5f2f8eeba4df302e98cef76" },
                new ApplicationRestriction{ Action = PrivilegeElevationActionType.Allow, Match = PrivilegeElevationMatchType.Hash, Value = "561580b0be4b50c5ba00d992d615496131aa95faaa73e2b3e4269dc6c38e84f8" }
            };
        }

        private class AppRestrictionComparer : IEqualityComparer<ApplicationRestriction>
        {
            public bool Equals(ApplicationRestriction x, ApplicationRestriction y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                    return false;
                return x.Action == y.Action && x.Match == y.Match && x.Value == y.Value;
            }

            public int GetHashCode(ApplicationRestriction obj)
            {
                return obj.Action.GetHashCode() ^ obj.Match.GetHashCode() ^ (obj.Value == null ? 0 : obj.Value.GetHashCode());
            }
        }
    }

    /// <summary>
    /// Root "configuration" element. The constructor sets version "1.0" and creates an empty
    /// policy, so a new instance serializes with both present.
    /// </summary>
    [XmlRoot(ElementName = "configuration")]
    public class AppRestrictionConfigXml
    {
        public AppRestrictionConfigXml()
        {
            Version = "1.0";
            RestrictionPolicyXml = new AppRestrictionPolicyXml();
        }

        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }

        [XmlElement(ElementName = "policy")]
        public AppRestrictionPolicyXml RestrictionPolicyXml { get; set; }
    }

    public class AppRestrictionPolicyXml
    {
        /// <summary>
        /// The two lists are created up front so callers can add paths without null checks.
        /// Serializing a new instance emits empty whitelist and blacklist elements.
        /// </summary>
        public AppRestrictionPolicyXml()
        {
            WhiteListXml = new AppRestrictionPathListXml();
            BlackListXml = new AppRestrictionPathListXml();
        }

        /// <summary>
        /// Written as the enum member's name. A new instance carries the enum's default value.
        /// </summary>
        [XmlAttribute(AttributeName = "kind")]
        public AppRestrictionKindXml KindXml { get; set; }

        [XmlElement(ElementName = "whitelist")]
        public AppRestrictionPathListXml WhiteListXml { get; set; }

        [XmlElement(ElementName = "blacklist")]
        public AppRestrictionPathListXml BlackListXml { get; set; }
    }

    public class AppRestrictionPathListXml
    {
        public AppRestrictionPathListXml()
        {
            // Each entry becomes a repeated "path" element directly inside its list element, with
            // no extra wrapper.
            Paths = new List<AppRestrictionPathXml>();
        }

        [XmlElement(ElementName = "path")]
        public List<AppRestrictionPathXml> Paths { get; set; }
    }

    /// <summary>
    /// One match rule. Each criterion is an optional attribute, and a null property is left out of
    /// the XML.
    /// </summary>
    public class AppRestrictionPathXml
    {
        [XmlAttribute(AttributeName = "contains")]
        public string Contains { get; set; }

        /// <summary>
        /// The property is named Equal but maps to the "equals" attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "equals")]
        public string Equal { get; set; }

        [XmlAttribute(AttributeName = "hash")]
        public string Hash { get; set; }

        [XmlAttribute(AttributeName = "startswith")]
        public string StartsWith { get; set; }

        [XmlAttribute(AttributeName = "endswith")]
        public string EndsWith { get; set; }

        [XmlAttribute(AttributeName = "signed")]
        public string Signed { get; set; }

    }
}
