/*
 * Runs the portability settings steps of a session by sending each call to a V2 or V3 portability
 * module, and records logon failures in a marker kept for each configuration. Logon and PostLogon
 * ask the version resolver which archive formats exist in the save paths. They run every matching
 * module and write the marker when either module reports an error or throws. Logoff reads that
 * marker to decide whether to save at all. It then runs just one module, picked from LegacyMode or
 * the PortabilityFormat setting rather than from the files on disk, and removes the marker at its
 * end. Each step runs inside the module error handler under the PortabilitySettings module.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Module.Portability.V2;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using System;
using ILogManager = BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager;
using LogAttribute = BrisaTec.ProfileUnity.Client.Framework.Logging.LogAttribute;
using ClientModule = BrisaTec.ProfileUnity.Client.Model.Module;
using BrisaTec.Sys.Io.Cloud;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    internal class PortabilityModule : IPortabilityModule
    {
        private readonly ILogManager _logManager;

        /// <summary>
        /// Failure marker keyed by Configuration.FileNameAndPathHash; it carries the logon outcome
        /// from Logon and PostLogon to Logoff, one marker per configuration.
        /// </summary>
        private readonly ILogonFailFileManager _logonFailFileManager;

        private readonly IModuleErrorHandler _moduleErrorHandler;

        private readonly IPortabilityModuleV2 _portabilityModuleV2;

        private readonly IPortabilityModuleV3 _portabilityModuleV3;

        private readonly ISettingsManager _settingsManager;

        private readonly IVersionResolver _versionResolver;

        private readonly IAppPaths _appPaths;

        private readonly ITriggerExeCommand _triggerExeCommand;

        public PortabilityModule(
            IPortabilityModuleV2 portabilityModuleV2,
            IPortabilityModuleV3 portabilityModuleV3,
            ISettingsManager settingsManager,
            ILogonFailFileManager logonFailFileManager,
            ILogManager logManager,
            IVersionResolver versionResolver,
            IModuleErrorHandler moduleErrorHandler,
            IAppPaths appPaths, ITriggerExeCommand triggerExeCommand)
        {
            _portabilityModuleV2 = portabilityModuleV2;
            _portabilityModuleV3 = portabilityModuleV3;

            _settingsManager = settingsManager;

            _logonFailFileManager = logonFailFileManager;

            _logManager = logManager;

            _versionResolver = versionResolver;

            _moduleErrorHandler = moduleErrorHandler;

            _appPaths = appPaths;
            _triggerExeCommand = triggerExeCommand;
        }

        /// <summary>
        /// Runs the restore for each archive format found. The marker is removed first, so a
        /// failure left over from an earlier session does not block this session's logoff. The
        /// method returns false whatever happens inside the handler.
        /// </summary>
        public bool Logon(Configuration configuration, bool performMappedDriveRefresh,
            bool performDesktopRefresh, string ini)
        {
            _moduleErrorHandler.Handle(ClientModule.PortabilitySettings, () =>
            {
                _logonFailFileManager.Delete(configuration.FileNameAndPathHash);

                _logonFailFileManager.Delete(configuration.FileNameAndPathHash);
                try
                {
                    // A flags value of V2, V3, both or None; with None neither module runs and no
                    // marker is written.
                    var fileSystemArchiveVersion = _versionResolver.GetArchiveFilesVersion(configuration);

                    if (fileSystemArchiveVersion == (PortabilityFileVersion.V2 | PortabilityFileVersion.V3))
                        _logManager.WriteInfo(
                            "a mix of v2 and v3 archives have been detected, both logon algo will be run.");

                    bool logonError = false;

                    // When both bits are set, an error from either the V2 or the V3 restore
                    // is recorded.
                    if ((fileSystemArchiveVersion & PortabilityFileVersion.V2) == PortabilityFileVersion.V2)
                        logonError = _portabilityModuleV2.Logon(configuration, performMappedDriveRefresh,
                            performDesktopRefresh, ini);

                    // The |= keeps a true from V2: if V2 returns true and V3 returns false,
                    // logonError stays true and the marker is written.
                    if ((fileSystemArchiveVersion & PortabilityFileVersion.V3) == PortabilityFileVersion.V3)
                        logonError |= _portabilityModuleV3.Logon(configuration, performMappedDriveRefresh,
                            performDesktopRefresh, ini);

                    // A reported error writes the marker without an exception; Logoff then skips
                    // saving unless PortabilitySaveDespiteErrors is set.
                    if (logonError)
                        _logonFailFileManager.Write(configuration.FileNameAndPathHash);
                    
                    return false;
                }
                catch (Exception e)
                {
                    // An exception also writes the marker, this time with the exception, and is
                    // then rethrown out of the handler's callback.
                    _logonFailFileManager.Write(e, configuration.FileNameAndPathHash);

                    throw;
                }
            });

            return false;
        }

        /// <summary>
        /// Follows the same flow as Logon but calls PostLogon on each module and does not delete
        /// the marker first. A marker written by Logon therefore stays in place even when PostLogon
        /// succeeds.
        /// </summary>
        public virtual bool PostLogon(Configuration configuration, bool performMappedDriveRefresh,
            bool performDesktopRefresh)
        {
            _moduleErrorHandler.Handle(ClientModule.PortabilitySettings, () =>
            {
                try
                {
                    var fileSystemArchiveVersion = _versionResolver.GetArchiveFilesVersion(configuration);

                    // Despite this message, both the V2 and V3 post-logon run when both bits are
                    // set. As in Logon, an error from either is kept.
                    if (fileSystemArchiveVersion == (PortabilityFileVersion.V2 | PortabilityFileVersion.V3))
                        _logManager.WriteInfo(
                            "a mix of v2 and v3 archives have been detected, but only v3 will actually run.");

                    var logonError = false;

                    if ((fileSystemArchiveVersion & PortabilityFileVersion.V2) == PortabilityFileVersion.V2)
                        logonError = _portabilityModuleV2.PostLogon(configuration, performMappedDriveRefresh,
                            performDesktopRefresh);

                    if ((fileSystemArchiveVersion & PortabilityFileVersion.V3) == PortabilityFileVersion.V3)
                        logonError |= _portabilityModuleV3.PostLogon(configuration, performMappedDriveRefresh,
                            performDesktopRefresh);

                    if (logonError)
                        _logonFailFileManager.Write(configuration.FileNameAndPathHash);
                    
                    return false;
                }
                catch (Exception e)
                {
                    _logonFailFileManager.Write(e, configuration.FileNameAndPathHash);

                    throw;
                }
            });

            return false;
        }

        /// <summary>
        /// Saves settings through one module. With the marker present and
        /// PortabilitySaveDespiteErrors off, the save is skipped; with the setting on, the save
        /// runs and only the log message differs.
        /// </summary>
        public void Logoff(Configuration configuration)
        {
            _moduleErrorHandler.Handle(ClientModule.PortabilitySettings, () =>
            {
                try
                {
                    //if logon error happened, skip logoff
                    if (_logonFailFileManager.Exists(configuration.FileNameAndPathHash) &&
                        !_settingsManager.PortabilitySaveDespiteErrors)
                    {
                        _logManager.WriteInfo("skipping portability logoff, logon error file exists");
                        return;
                    }
                    
                    if (_logonFailFileManager.Exists(configuration.FileNameAndPathHash) &&
                        _settingsManager.PortabilitySaveDespiteErrors)
                    {
                        _logManager.WriteInfo(
                            "logon error file exists, but will NOT skip, PortabilitySaveDespiteErrors == true");
                    }

                    // The module is chosen from configuration and settings, not from the archives
                    // found at logon. A session restored from V2 files therefore saves through V3
                    // when PortabilityFormat is V3 and LegacyMode is off.
                    ChooseVersionBasedOnConfig(configuration).Logoff(configuration);
                }
                finally
                {
                    // Runs on normal return, on the skip path and on an exception, so the next
                    // Logon starts without a marker from this session.
                    _logonFailFileManager.Delete(configuration.FileNameAndPathHash);
                }
            });
        }

        /// <summary>
        /// LegacyMode overrides the PortabilityFormat setting and forces V2, and Extra is served by
        /// the V3 module. Any other value throws, and inside Logoff the finally block still runs.
        /// </summary>
        private IPortabilityModule ChooseVersionBasedOnConfig(Configuration configuration)
        {
            if (configuration.LegacyMode)
            {
                return _portabilityModuleV2;
            }
            
            switch (_settingsManager.PortabilityFormat)
            {
                case PortabilityFormat.V2:
                    return _portabilityModuleV2;
                case PortabilityFormat.V3:
                case PortabilityFormat.Extra:
                    return _portabilityModuleV3;
                default:
                    throw new Exception("unexpected PortabilityFormat " + _settingsManager.PortabilityFormat);
            }
        }
    }
}
