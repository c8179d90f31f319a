/*
 * Reads configuration .ini files from a source path, decrypts them and expands their tokens, then
 * parses each into a Configuration tagged with its file name, path and path hash. Find resolves
 * the path in a fixed order: first a single .ini file, then a folder of .ini files, then a
 * fallback file or folder from the secondary-path service. It also reports whether the source
 * could be reached. Cache copies the found files into a per-user local folder, and on an initial
 * logon first wipes that folder while keeping the directory-group fields of .filter files.
 * GetCachedConfigurations then reads from that folder. File and folder failures are caught and
 * logged rather than thrown, so a bad file or unreachable share gives fewer results instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.ProfileUnity.Client.LegacyReader;
using BrisaTec.ProfileUnity.Client.Module;
using BrisaTec.ProfileUnity.Client.TokenTranslator;
using LW.Public.Extensions;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client
{
    /// <summary>
    /// Holds only injected services and no state of its own, so calls depend on one another only
    /// through the files Cache leaves in the local cache folder.
    /// </summary>
    class ConfigManager : IConfigManager
    {

        readonly IComputerInfo _computerInfo;
        readonly IConfigurationFileReader _configurationFileReader;
        readonly IEnvironmentVariableTranslator _environmentVariableTranslator;
        /// <summary>
        /// Source files are checked, listed, read and downloaded through this abstraction, while
        /// the local cache folder is handled with System.IO directly.
        /// </summary>
        readonly ICloudFileSystemReadOnly _fileSystem;
        readonly ILogManager _logManager;
        readonly IMacroTranslator _macroTranslator;
        /// <summary>
        /// Consulted by Find only when the given path is neither a reachable .ini file nor a
        /// reachable folder.
        /// </summary>
        readonly ISecondaryPath _secondaryPath;
        readonly IHashManager _hashManager;
        private readonly IFilterSerializer _filterSerializer;

        /// <summary>
        /// Stores each dependency as given with no null checks, so a missing service fails only
        /// when a method first uses it.
        /// </summary>
        public ConfigManager(IComputerInfo computerInfo,
                             IConfigurationFileReader configurationFileReader,
                             IEnvironmentVariableTranslator environmentVariableTranslator,
                             ICloudFileSystemReadOnly fileSystem,
                             ILogManager logManager,
                             IMacroTranslator macroTranslator,
                             ISecondaryPath secondaryPath,
                             IHashManager hashManager,
                             IFilterSerializer filterSerializer)
        {
            _computerInfo = computerInfo;
            _configurationFileReader = configurationFileReader;
            _environmentVariableTranslator = environmentVariableTranslator;
            _fileSystem = fileSystem;
            _logManager = logManager;
            _macroTranslator = macroTranslator;
            _secondaryPath = secondaryPath;
            _hashManager = hashManager;
            _filterSerializer = filterSerializer;
        }

        /// <summary>
        /// Returns one ConfigurationInfo per file that loads and parses. A file that throws at any
        /// step is logged with its stack trace and left out while the rest continue. An empty or
        /// unreachable path gives an empty list, not an error.
        /// </summary>
        [Log(Args = true)]
        public virtual List<ConfigurationInfo> GetConfigurations(string path)
        {
            var configurations = new List<ConfigurationInfo>();

            var files = Find(path, out var pathIsAccessible);
            foreach (var file in files)
            {
                try
                {
                    _logManager.WriteDebug("loading raw data from " + file);
                    var raw = _fileSystem.File.ReadAllText(file);
                    // Empty text, or text starting with ';' (an ini comment), is taken as plain.
                    // Anything else is treated as encrypted and replaced by its decrypted form, so
                    // an unencrypted file must start with a comment line to avoid decryption.
                    if (!string.IsNullOrEmpty(raw) && !raw.StartsWith(";"))
                    {
                        raw = raw.AesDecrypt();
                    }
                    // FileContents keeps the decrypted but untranslated text, which the reader
                    // receives below alongside the translated version.
                    var info = new ConfigurationInfo
                               {
                                   FileContents = raw,
                                   FileNameAndPath = file
                               };
                    _logManager.WriteDebug("   replacing tokens");
                    var withTokens = _environmentVariableTranslator.Replace(raw);
                    // Any %NAME% still present after environment translation, such as %FOO% or
                    // %X(1)%, was not resolved. Names are collected case-insensitively, so %foo%
                    // and %FOO% are logged once, and the text itself goes on unchanged.
                    var leftoverEnv = Regex.Matches(withTokens, @"%([A-Za-z_][A-Za-z0-9_\(\)]*)%");
                    if (leftoverEnv.Count > 0)
                    {
                        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        foreach (Match m in leftoverEnv) names.Add(m.Groups[1].Value);
                        _logManager.WriteDebug("   unresolved environment tokens : " + string.Join(", ", names));
                    }
                    // Macros are expanded after environment variables, and this method does not
                    // run the macro output back through the environment translator.
                    withTokens = _macroTranslator.Replace(withTokens);
                    info.FileContentsWithTokensReplaced = withTokens;
                    _logManager.WriteDebug("   creating configuration");

                    var configuration = _configurationFileReader.Read(info.FileContentsWithTokensReplaced, info.FileContents);
                    configuration.FileName = _fileSystem.Path.GetFileName(info.FileNameAndPath);
                    configuration.FileNameAndPath = info.FileNameAndPath;
                    // A hash of the full source path is stored alongside the plain name and path.
                    configuration.FileNameAndPathHash = _hashManager.HashString(info.FileNameAndPath);
                    _logManager.WriteDebug("      configuration.FileNameAndPath     : " + configuration.FileNameAndPath);
                    _logManager.WriteDebug("      configuration.FileNameAndPathHash : " + configuration.FileNameAndPathHash);

                    info.Configuration = configuration;
                    configurations.Add(info);
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("loading of '" + file + "' failed with " + ex.GetType().Name + " " + ex.Message + " " + ex.StackTrace);
                }
            }

            _logManager.WriteDebug($"found {configurations.Count} configuration files");
            return configurations;
        }

        /// <summary>
        /// The folder comes from CachePath alone, whatever path is passed in.
        /// </summary>
        [Log(Args = true)]
        public virtual List<ConfigurationInfo> GetCachedConfigurations(string path)
        {
            var cachePath = CachePath();

            return GetConfigurations(cachePath);
        }

        /// <summary>
        /// Copies the source .ini files into the local cache for later use by
        /// GetCachedConfigurations. If the source cannot be reached, the method returns before
        /// touching the cache, leaving any earlier copies in place for that fallback.
        /// </summary>
        [Log(Args = true)]
        public virtual void Cache(string path, bool initialLogon)
        {
            _logManager.WriteDebug("path             : " + path);
            _logManager.WriteDebug($"initialLogon     : {initialLogon}");

            var files = Find(path, out var pathIsAccessible);
            _logManager.WriteDebug($"pathIsAccessible : {pathIsAccessible}");
            if (!pathIsAccessible)
            {
                _logManager.WriteWarning("pathIsAccessible is false, will rely on cache (if any)");
                return;
            }

            var cachePath = CachePath();
            _logManager.WriteDebug("cachePath : " + cachePath);
            // Only an initial logon with a reachable source clears the cache. On later calls files
            // are overwritten one by one, and cached files no longer present at the source remain.
            if (pathIsAccessible && initialLogon && Directory.Exists(cachePath))
            {
                _logManager.WriteDebug("pathIsAccessible and initialLogon are true, clearing primary cache files");
                ClearPrimaryIniCache(cachePath);
            }

            foreach (var source in files)
            {
                var fileName = Path.GetFileName(source);
                var sourceFilePath = source;
                // The cache is flat: each file goes to the cache folder root under its own name.
                var destinationFilePath = Path.Combine(cachePath, fileName);

                // Because the folder is created inside the loop, none is created when Find returns
                // no files.
                if (!Directory.Exists(cachePath))
                {
                    Directory.CreateDirectory(cachePath);
                }
                _logManager.WriteDebug("download '" + sourceFilePath + "' to '" + destinationFilePath + "'");
                // Download errors are logged inside TryFileDownload and not rethrown, and the
                // existence check afterwards flags a missing destination.
                TryFileDownload(sourceFilePath, destinationFilePath, true);
                if (!File.Exists(destinationFilePath)) _logManager.WriteWarning("download failed!");
            }
        }

        // Wipes a stale primary-server cache. .filter files are NOT removed - they
        // carry AD/computer fields, so they are stripped to those fields instead.
        // All other files and subfolders are deleted.
        internal virtual void ClearPrimaryIniCache(string cachePath)
        {
            // Only top-level files are handled here, while the contents of subfolders go with the
            // recursive deletes below. Each failure is logged and the loop continues, so a locked
            // file stays while the others are removed.
            foreach (var file in Directory.GetFiles(cachePath))
            {
                if (file.EndsWith(".filter", StringComparison.OrdinalIgnoreCase))
                {
                    StripFilterFileToAdFields(file);
                }
                else
                {
                    try { File.Delete(file); }
                    catch (Exception ex) { _logManager.WriteError("ClearPrimaryIniCache File.Delete failed " + file + " " + ex.GetType().Name + " " + ex.Message); }
                }
            }

            foreach (var directory in Directory.GetDirectories(cachePath))
            {
                try { Directory.Delete(directory, true); }
                catch (Exception ex) { _logManager.WriteError("ClearPrimaryIniCache Directory.Delete failed " + directory + " " + ex.GetType().Name + " " + ex.Message); }
            }
        }

        // Load the .filter, keep only the AD/computer fields, and save it back.
        // All other fields are cleared.
        internal virtual void StripFilterFileToAdFields(string file)
        {
            // The outer catch covers failures of the lock itself and of Save, so this method
            // passes no exception on to ClearPrimaryIniCache.
            try
            {
                // The lock name carries the Global\ prefix, which on Windows places a named mutex
                // in the namespace shared by all sessions, so other users of this name are kept
                // out while the file is read and rewritten.
                MutexUtil.MutexLock(@"Global\FilterCacheIO", 60000, _logManager, () =>
                {
                    FilterData loaded;
                    try
                    {
                        // A file that cannot be read, or that loads as null, is left exactly as it
                        // was rather than overwritten with an empty filter.
                        loaded = _filterSerializer.Load(file);
                    }
                    catch (Exception ex)
                    {
                        _logManager.WriteWarning("StripFilterFileToAdFields: could not read '" + file + "' (" + ex.GetType().Name + " " + ex.Message + "), leaving it in place");
                        return;
                    }

                    if (loaded == null)
                    {
                        _logManager.WriteDebug("StripFilterFileToAdFields: '" + file + "' loaded null, leaving it in place");
                        return;
                    }

                    // Only these nine fields are carried over. Every other property keeps the
                    // value of a new FilterData, and the result overwrites the same file.
                    var stripped = new FilterData
                    {
                        UserGroups = loaded.UserGroups,
                        AzureUserGroups = loaded.AzureUserGroups,
                        PrimaryGroup = loaded.PrimaryGroup,
                        OuUser = loaded.OuUser,
                        OuComputer = loaded.OuComputer,
                        MachineGroupMembershipPrincipals = loaded.MachineGroupMembershipPrincipals,
                        Domain = loaded.Domain,
                        LogonDomain = loaded.LogonDomain,
                        AdDetails = loaded.AdDetails
                    };

                    _filterSerializer.Save(stripped, file);
                    _logManager.WriteDebug("StripFilterFileToAdFields: preserved AD fields in '" + file + "'");
                });
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("StripFilterFileToAdFields: could not preserve AD fields from '" + file + "' (" + ex.GetType().Name + " " + ex.Message + "), leaving it in place");
            }
        }

        /// <summary>
        /// Resolution order is an existing file ending in .ini (any case), then an existing folder,
        /// then the secondary-path fallbacks, and pathIsAccessible is set on every return. For
        /// example, a null or empty path gives an empty list with false, and an existing file named
        /// config.txt is not taken directly but falls through to the fallback branch.
        /// </summary>
        [Log(Args = true)]
        protected virtual List<string> Find(string path, out bool pathIsAccessible)
        {
            var files = new List<string>();

            if (string.IsNullOrEmpty(path))
            {
                _logManager.WriteDebug("no ini file name and path provided via settings, command line, or registry.");
                pathIsAccessible = false;
                return files;
            }

            var pathPointsToAccessibleFile = TryFileExists(path);
            var pathPointsToAccessibleDirectory = TryDirectoryExists(path);

            _logManager.WriteDebug($"path                 : {path}");
            _logManager.WriteDebug($"path file exists     : {pathPointsToAccessibleFile}");
            _logManager.WriteDebug($"path file exists     : {File.Exists(path)}");
            _logManager.WriteDebug($"path folder exists   : {pathPointsToAccessibleDirectory}");
            _logManager.WriteDebug($"path folder exists   : {Directory.Exists(path)}");

            if (pathPointsToAccessibleFile && path.EndsWith(".ini", StringComparison.InvariantCultureIgnoreCase))
            {
                _logManager.WriteDebug("path is an accesssible ini file, skipping rest of search");
                pathIsAccessible = true;
                files.Add(path);
            }
            else if (pathPointsToAccessibleDirectory)
            {
                _logManager.WriteDebug("searching for *.ini in path = " + path);
                pathIsAccessible = true;
                // The extra EndsWith check keeps only names ending in exactly ".ini" with a
                // case-sensitive match, so a listed file named A.INI is dropped here.
                files.AddRange(TryDirectoryGetFiles(path, "*.ini", out var error).Where(x => x.EndsWith(".ini")).ToArray());
                // A listing failure turns the result back to inaccessible, which makes Cache
                // return early even though the folder exists.
                if (error) pathIsAccessible = false;
            }

            else
            {
                // Both fallbacks are requested, and the folder is preferred below when both exist.
                var accessibleFilePath = _secondaryPath.GetAccessibleFile(path, "iniFile");
                var accessibleFolderPath = _secondaryPath.GetAccessibleFolder(path, "iniFolder");

                _logManager.WriteDebug("iniFile     : " + accessibleFilePath);
                _logManager.WriteDebug("iniFolder   : " + accessibleFolderPath);

                var pathPointsToAccessibleFile2 = false;
                try
                {
                    pathPointsToAccessibleFile2 = _fileSystem.File.Exists(accessibleFilePath);
                }
                catch (Exception)
                {
                    _logManager.WriteWarning("unable to access iniFile '" + accessibleFilePath + "'");
                }

                var pathPointsToAccessibleDirectory2 = false;
                try
                {
                    pathPointsToAccessibleDirectory2 = _fileSystem.Directory.Exists(accessibleFolderPath);
                }
                catch (Exception)
                {
                    _logManager.WriteWarning("unable to access iniFolder '" + accessibleFolderPath + "'");
                }

                // Either probe may throw for an unreachable share, which only leaves its flag
                // false. When both flags are false, the search ends here with no files.
                if (!pathPointsToAccessibleFile2 && !pathPointsToAccessibleDirectory2)
                {
                    _logManager.WriteWarning("either iniFile nor iniFolder are accessible");
                    pathIsAccessible = false;
                    return files;
                }

                // The folder is tested before the file, so it wins when both are reachable.
                if (TryDirectoryExists(accessibleFolderPath))
                {
                    _logManager.WriteDebug("searching for *.ini in directory = " + accessibleFolderPath);
                    pathIsAccessible = true;
                    files.AddRange(TryDirectoryGetFiles(accessibleFolderPath, "*.ini", out var error).Where(x => x.EndsWith(".ini")).ToArray());
                    if (error) pathIsAccessible = false;
                }
                else if (TryFileExists(accessibleFilePath))
                {
                    _logManager.WriteDebug("adding to ini list file = " + accessibleFilePath);
                    pathIsAccessible = true;
                    // The resolved secondary file path is added here.
                    files.Add(accessibleFilePath);
                }
                else
                {
                    // Reached only when a fallback that just passed its existence check no longer
                    // tests as existing.
                    _logManager.WriteError("specified ini file/folder path did not exist, file/folder = " + path);
                    pathIsAccessible = false;
                }
            }
            _logManager.WriteDebug($"found {files.Count} files");
            files.ForEach(x => _logManager.WriteDebug("   " + x));
            return files;
        }

        /// <summary>
        /// Logs any exception from the file system and returns false, so to callers an unreachable
        /// location looks the same as a missing one.
        /// </summary>
        private bool TryFileExists(string path)
        {
            try
            {
                return _fileSystem.File.Exists(path);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("TryFileExists failed " + ex.GetType().Name + " " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same exception-to-false handling as TryFileExists, for folders.
        /// </summary>
        private bool TryDirectoryExists(string path)
        {
            try
            {
                return _fileSystem.Directory.Exists(path);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("TryDirectoryExists failed " + ex.GetType().Name + " " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Both a failed listing and an empty folder return an empty array, so errorOccured is the
        /// only way callers can tell them apart.
        /// </summary>
        private string[] TryDirectoryGetFiles(string path, string searchPattern, out bool errorOccured)
        {
            errorOccured = false;

            try
            {
                return _fileSystem.Directory.GetFiles(path, searchPattern);
            }
            catch (Exception ex)
            {
                errorOccured = true;
                _logManager.WriteError("TryDirectoryGetFiles failed " + ex.GetType().Name + " " + ex.Message);
                return new string[0];
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so Cache checks the destination file afterwards.
        /// </summary>
        private void TryFileDownload(string sourceFileName, string destinationFileName, bool overwrite)
        {
            try
            {
                _fileSystem.File.Download(sourceFileName, destinationFileName, overwrite);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("TryFileDownload failed " + ex.GetType().Name + " " + ex.Message);
            }
        }

        /// <summary>
        /// Per-user folder under ProgramData, expanded for the current process, for example
        /// C:\ProgramData\Renvetor\ProfileUnity\Ini\jsmith for a user named jsmith on drive C.
        /// </summary>
        internal static string CachePath()
        {
            // Mono on Linux takes the backslashes as part of a folder name in some calls only,
            // so they are turned into its separator (no change on Windows).
            return Environment.ExpandEnvironmentVariables(
                Path.Combine(
                    @"%systemdrive%\ProgramData\Renvetor\ProfileUnity\Ini",
                    "%username%")
            ).Replace('\\', Path.DirectorySeparatorChar);
        }
    }

    /// <summary>
    /// Per-file result of GetConfigurations: the source path, the decrypted text, the text after
    /// environment and macro translation, and the parsed Configuration.
    /// </summary>
    public class ConfigurationInfo : IConfigurationInfo
    {
        public string FileNameAndPath { get; set; }
        public string FileContents { get; set; }
        public string FileContentsWithTokensReplaced { get; set; }
        public Configuration Configuration { get; set; }

    }
}
