/*
 * Saves the user's file associations at logoff and restores them at the next logon, handing them
 * over as a renamed file in the user profile folder. Logoff clears old files, exports to
 * AppAssoc.json and renames the result to BrisatecAssoc.txt. Logon sets the no-new-app alert again
 * and queues a run-once post-flight entry. PostLogon goes through the error handler to
 * ProcessLogon, which takes a per-user global mutex and then runs ProcessLogonInternal. That
 * method renames the file back to AppAssoc.json, imports it and deletes all three names. Both
 * sides do nothing when retainUserFileAssociations is false, and failures in the rename, import
 * and export steps are logged, not rethrown.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Module.Common;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.FileAssociationBackup
{
    internal class FileAssociationBackup : IFileAssociationBackup
    {
        private readonly ILogManager _logManager;
        private readonly IComputerInfo _computerInfo;
        private readonly ICommandLineManager _commandLineManager;
        private readonly IFileAssociationModule _fileAssociation;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPostFlightManager _postFlightManager;
        private readonly IAppPaths _appPaths;
        private readonly ISettingsManager _settingsManager;
        private readonly IRegistryManager _registryManager;

        public FileAssociationBackup(ILogManager logManager, IComputerInfo computerInfo,
            ICommandLineManager commandLineManager, IFileAssociationModule fileAssociation, IModuleErrorHandler moduleErrorHandler,
            IPostFlightManager postFlightManager, IAppPaths appPaths, ISettingsManager settingsManager, IRegistryManager registryManager)
        {
            _logManager = logManager;
            _computerInfo = computerInfo;
            _commandLineManager = commandLineManager;
            _fileAssociation = fileAssociation;
            _moduleErrorHandler = moduleErrorHandler;
            _postFlightManager = postFlightManager;
            _appPaths = appPaths;
            _settingsManager = settingsManager;
            _registryManager = registryManager;
        }

        public virtual void Logon(ILogManager callingLogManager, bool retainUserFileAssociations, string ini)
        {
            // Returning here also skips queuing the post-flight entry.
            if (!retainUserFileAssociations) return;

            _moduleErrorHandler.Handle(Model.Module.FileAssociationBackup, () =>
            {
                // Since "no new app" gets lost post MS updates, we explicitly set it again
                _fileAssociation.SetNoNewAppAlert(callingLogManager);

                // Queues this module to run once after logon with the given ini; no restore
                // happens in this method.
                _postFlightManager.Add(Model.Module.FileAssociationBackup, PostFlightTiming.RunOnce, true, ini, null);
            });
        }

        public virtual void PostLogon(bool retainUserFileAssociations)
        {
            _moduleErrorHandler.Handle(Model.Module.FileAssociationBackup, () =>
            {
                ProcessLogon(retainUserFileAssociations);
            });
        }

        [Log]
        public virtual void ProcessLogon(bool retainUserFileAssociations)
        {
            try
            {
                // The mutex name contains the user name, so sessions of the same user restore one
                // at a time across sessions, while different users do not block each other; the
                // wait is 60000 ms, or 60 seconds.
                MutexUtil.MutexLock(@"Global\FileAssociationBackup-" + Environment.UserName, 60000, _logManager, () =>
                {
                    ProcessLogonInternal(retainUserFileAssociations);
                });
            }
            catch (TimeoutException tEx)
            {
                // Only a timeout is caught here; the restore is then skipped for this logon and
                // logged as an error.
                _logManager.WriteError(tEx);
            }
        }
        
        [Log]
        public virtual void ProcessLogonInternal(bool retainUserFileAssociations)
        {
            if (!_settingsManager.FileAssociationBackup)
            {
                _logManager.WriteDebug("File Association Backup Disabled");
                return;
            }

            if (!retainUserFileAssociations)
            {
                _logManager.WriteDebug("retainUserFileAssociations == false, done");
                return;
            }

            // All three names are in the profile root; here createdFile is AppAssoc.txt, an
            // in-between name and not Logoff's BrisatecAssoc.json.
            string userprofile = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
            string lingeringFile = Path.Combine(userprofile, "BrisatecAssoc.txt");
            string createdFile = Path.Combine(userprofile, "AppAssoc.txt");
            string fileAssocJson = Path.Combine(userprofile, "AppAssoc.json");
            try
            {
                // BrisatecAssoc.txt is the name Logoff leaves behind, and its presence is the only
                // signal that a backup exists to restore.
                if (File.Exists(lingeringFile))
                {
                    _logManager.WriteDebug($"File {lingeringFile} does exist");

                    _logManager.WriteDebug($"moving {lingeringFile} to {createdFile}");
                    // BrisatecAssoc.txt becomes AppAssoc.txt and then AppAssoc.json, the path in
                    // fileAssocJson. If a target name already exists, the move throws, the catch
                    // logs it, and the finally block deletes the backup without importing it.
                    File.Move(lingeringFile, createdFile);

                    _logManager.WriteDebug($"moving {createdFile} to {Path.ChangeExtension(createdFile, ".json")}");
                    File.Move(createdFile, Path.ChangeExtension(createdFile, ".json"));

                    _logManager.WriteDebug($"importing {fileAssocJson}");
                    _fileAssociation.ImportFileAssociations(fileAssocJson);
                }
                else
                {
                    _logManager.WriteDebug($"File {lingeringFile} does not exist");
                }
            }
            catch (Exception e)
            {
                // A failure is only logged at debug level, and the clean-up below still runs.
                _logManager.WriteDebug("FileAssociationBackup Exception: " + e.Message);
            }
            finally
            {
                // Clean up
                if (File.Exists(lingeringFile))
                {
                    // This runs whether or not the import succeeded, so each backup is used at
                    // most once; an exception from a delete here is not caught in this method.
                    _logManager.WriteDebug("deleting file " + lingeringFile);
                    File.Delete(lingeringFile);
                }

                if (File.Exists(createdFile))
                {
                    _logManager.WriteDebug("deleting file " + createdFile);
                    File.Delete(createdFile);
                }

                if (File.Exists(fileAssocJson))
                {
                    _logManager.WriteDebug("deleting file " + fileAssocJson);
                    File.Delete(fileAssocJson);
                }
            }
        }

        [Log]
        public virtual void Logoff(bool retainUserFileAssociations)
        {
            if (!retainUserFileAssociations)
            {
                _logManager.WriteDebug("retainUserFileAssociations == false, done");
                return;
            }

            _logManager.WriteInfo("FileAssociationBackup.Logoff start");

            string userprofile = Environment.ExpandEnvironmentVariables("%USERPROFILE%");
            string fileAssocJson = Path.Combine(userprofile, "AppAssoc.json");
            string createdFile = Path.Combine(userprofile, "BrisatecAssoc.json");
            string lingeringFile = Path.Combine(userprofile, "BrisatecAssoc.txt");

            _logManager.WriteDebug("fileAssocJson : " + fileAssocJson);
            _logManager.WriteDebug("createdFile   : " + createdFile);
            _logManager.WriteDebug("lingeringFile : " + lingeringFile);

            try
            {
                // The backup runs only on 64-bit systems; otherwise the method returns without
                // writing the end log line.
                if (_computerInfo.Is64BitOperatingSystem)
                {
                    // Removes files left from an earlier run first, because File.Move throws when
                    // its target already exists.
                    if (File.Exists(lingeringFile))
                    {
                        _logManager.WriteDebug("deleting lingeringFile");
                        File.Delete(lingeringFile);
                    }

                    if (File.Exists(createdFile))
                    {
                        _logManager.WriteDebug("deleting createdFile");
                        File.Delete(createdFile);
                    }

                    if (File.Exists(fileAssocJson))
                    {
                        _logManager.WriteDebug("deleting fileAssocJson");
                        File.Delete(fileAssocJson);
                    }

                    // The export goes to AppAssoc.json, and the two renames below end with
                    // BrisatecAssoc.txt, which is the name Logon looks for.
                    _fileAssociation.ExportFileAssociations(fileAssocJson);

                    _logManager.WriteDebug("moving fileAssocJson to createdFile");
                    // If the export produced no file, this move throws and the catch logs it,
                    // leaving no backup for the next logon.
                    File.Move(fileAssocJson, createdFile);

                    _logManager.WriteDebug("moving createdFile to createdFile.txt");
                    File.Move(createdFile, Path.ChangeExtension(createdFile, ".txt"));
                }
                else
                {
                    _logManager.WriteInfo("FileAssociationBackup did not run. Machine must be 64 bit in order to run.");
                    return;
                }
            }
            catch (Exception e)
            {
                // Failures are logged at debug level only, and the end line is still written.
                _logManager.WriteDebug("FileAssociationBackup failed. " + e.Message);
            }

            _logManager.WriteInfo("FileAssociationBackup.Logoff end");
        }
    }
}
