/*
 * Deletes *.token files from a set of cache folders: the expanded DataPaths.CachePaths entries
 * plus one folder from _appPaths, each searched recursively through _filesystemSearch. Run()
 * clears every token file on a background task. Run(username) works on the calling thread and
 * deletes only files whose names end in that user's SID. A failed delete is logged as a warning
 * and the loop moves on; any other failure ends the run with a warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

namespace BrisaTec.ProfileUnity.Client.CmdService.Extras
{
    internal class TokenFileCleanup : ITokenFileCleanup
    {
        private readonly IAppPaths _appPaths;
        private readonly IFilesystemSearch _filesystemSearch;
        private readonly ILogManager _logManager;

        public TokenFileCleanup(ILogManager logManager, IAppPaths appPaths, IFilesystemSearch filesystemSearch)
        {
            _logManager = logManager;
            _appPaths = appPaths;
            _filesystemSearch = filesystemSearch;
        }

        [Log]
        public virtual void Run()
        {
            // Removes all token files, whoever they belong to, on an unawaited task, so the method
            // returns before any file is touched.
            Task.Run(() =>
            {
                try
                {
                    _logManager.WriteInfo("TokenFileCleanup.Run.Task begin");

                    var dataPathsList = new List<string>();
                    foreach (var p in DataPaths.CachePaths)
                    {
                        // Each entry is expanded so any %VAR% in it resolves against this
                        // process's environment at the time of the run.
                        var dataPath = Environment.ExpandEnvironmentVariables(p);
                        dataPathsList.Add(dataPath);
                    }

                    dataPathsList.Add(_appPaths.FlexAppDiaTempChildVhdFolder);

                    foreach (var dataPath in dataPathsList)
                    {
                        _logManager.WriteInfo($"TokenFileCleanup.Run.Task cleaning path '{dataPath}'");
                        var files = new List<string>();
                        // GetFiles appends matches into the list it is given, so a fresh list per
                        // path keeps results from different folders apart.
                        _filesystemSearch.GetFiles(dataPath, "*.token", SearchOption.AllDirectories, files);

                        if (files.Count == 0)
                            _logManager.WriteInfo("TokenFileCleanup.Run.Task no token files found in path");

                        foreach (var file in files)
                        {
                            _logManager.WriteInfo($"TokenFileCleanup.Run.Task deleting file '{file}'");
                            // The per-file try lets one locked or missing file fail without
                            // stopping the remaining deletions.
                            try
                            {
                                File.Delete(file);
                            }
                            catch (Exception deleteException)
                            {
                                _logManager.WriteWarning(
                                    $"TokenFileCleanup.Run.Task delete exception {deleteException.GetType().Name} {deleteException.Message}");
                            }
                        }
                    }

                    _logManager.WriteInfo("TokenFileCleanup.Run.Task end");
                }
                catch (Exception exception)
                {
                    _logManager.WriteWarning("TokenFileCleanup.Run.Task exception begin");
                    _logManager.WriteWarning(exception);
                    _logManager.WriteWarning("TokenFileCleanup.Run.Task exception end");
                }
            });
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. A user name that cannot be turned into a SID,
        /// including null or empty, ends the method with a warning and deletes nothing.
        /// </summary>
        [Log]
        public virtual void Run(string username)
        {
            try
            {
                _logManager.WriteInfo($"TokenFileCleanup.Run '{username}' begin");

                var securityIdentifier = TryGetSecurityIdentifier(username);
                if (securityIdentifier == null)
                {
                    _logManager.WriteWarning($"TokenFileCleanup.Run could not translate user '{username}' into sid, done");
                    return;
                }

                // The string form of the SID is what IsUserToken matches against each file name.
                var sid = securityIdentifier.ToString();
                _logManager.WriteDebug("sid : " + sid);

                var dataPathsList = new List<string>();
                foreach (var p in DataPaths.CachePaths)
                {
                    var dataPath = Environment.ExpandEnvironmentVariables(p);
                    dataPathsList.Add(dataPath);
                }

                dataPathsList.Add(_appPaths.FlexAppDiaTempChildVhdFolder);

                foreach (var dataPath in dataPathsList)
                {
                    _logManager.WriteInfo($"TokenFileCleanup.Run '{username}' cleaning path '{dataPath}'");
                    var tokenFilesList = new List<string>();

                    _filesystemSearch.GetFiles(dataPath, "*.token", SearchOption.AllDirectories, tokenFilesList);

                    // Only the file name, not its folder, is tested, so a SID that appears in a
                    // directory name does not cause a match.
                    var filesToDelete = tokenFilesList.Where(f => IsUserToken(Path.GetFileName(f), sid)).ToList();

                    if (filesToDelete.Count == 0)
                        _logManager.WriteInfo($"TokenFileCleanup.Run '{username}' no token files found in path");

                    foreach (var file in filesToDelete)
                    {
                        _logManager.WriteInfo($"TokenFileCleanup.Run '{username}' deleting file '{file}'");
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception deleteException)
                        {
                            _logManager.WriteWarning(
                                $"TokenFileCleanup.Run '{username}' delete exception {deleteException.GetType().Name} {deleteException.Message}");
                        }
                    }
                }

                _logManager.WriteInfo($"TokenFileCleanup.Run '{username}' end");
            }
            catch (Exception exception)
            {
                _logManager.WriteWarning($"TokenFileCleanup.Run '{username}' exception begin");
                _logManager.WriteWarning(exception);
                _logManager.WriteWarning($"TokenFileCleanup.Run '{username}' exception end");
            }
        }

        /// <summary>
        /// True when the name ends with the SID followed by ".token" or by "iso.token", ignoring
        /// case; null or empty arguments give false. Both suffixes are needed because a name ending
        /// in "iso.token" does not end with sid + ".token". Example with sid S-1-5-21-1-2-3-1001:
        /// "xS-1-5-21-1-2-3-1001.token" and "xS-1-5-21-1-2-3-1001ISO.token" match, while "x.token"
        /// does not.
        /// </summary>
        internal static bool IsUserToken(string fileName, string sid)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(sid)) return false;

            return fileName.EndsWith(sid + ".token", StringComparison.OrdinalIgnoreCase)
                   || fileName.EndsWith(sid + "iso.token", StringComparison.OrdinalIgnoreCase);
        }

        private static SecurityIdentifier TryGetSecurityIdentifier(string user)
        {
            try
            {
                return string.IsNullOrEmpty(user)
                    ? null
                    : (SecurityIdentifier)new NTAccount(user).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
