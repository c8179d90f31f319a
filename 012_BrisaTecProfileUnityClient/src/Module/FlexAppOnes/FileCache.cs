/*
 * Keeps local copies of files from a cloud file system in cache folders, and deletes copies that
 * no user still holds. Cache maps a source file to cachePath plus its file name. It downloads
 * synchronously when no copy exists, and in the background to a .next file when the source has
 * changed; a later call then promotes the .next file. Each user handed a cached file gets a marker
 * named name.{Sid}.token beside it. The static _tokenFiles and _cachePaths sets record which
 * markers and folders this process has used. Clean uses those sets to delete this user's untracked
 * markers and then any cached file with no marker from any user. The work runs under MutexLock
 * with names built from a hash of the source path or the cache path.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Threading;
using BrisaTec.Sys.Io.Cloud.Cloud;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace BrisaTec.ProfileUnity.Client.Module.FlexAppOnes
{
    internal class FileCache : IFileCache
    {
        /// <summary>
        /// Passed to MutexLock by Cache and UsageCount. CLEAN_TIMEOUT, five times larger, is passed
        /// when cleaning a folder.
        /// </summary>
        private const int FILECACHE_TIMEOUT = 60000;
        private const int CLEAN_TIMEOUT = 300000;

        private readonly ILogManager _logManager;
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly IComputerInfo _computerInfo;
        private readonly IHashManager _hashManager;

        public FileCache(ILogManager logManager, ICloudFileSystemReadOnly fileSystem, IComputerInfo computerInfo, IHashManager hashManager)
        {
            _logManager = logManager;
            _fileSystem = fileSystem;
            _computerInfo = computerInfo;
            _hashManager = hashManager;
        }

        /// <summary>
        /// Process-wide set of lowercased full token paths that AddToken has created or confirmed;
        /// each key equals its value. It is shared by all instances. RemoveUnusedTokenFilesForUser
        /// deletes any token of the current Sid that is not in this set, so in a process that never
        /// called Cache, all of this user's tokens count as unused.
        /// </summary>
        internal static readonly Dictionary<string, string> _tokenFiles = new Dictionary<string, string>();

        /// <summary>
        /// Lowercased cache folders recorded by CacheInternal, plus those Clean() adds from
        /// DataPaths.CachePaths. Clean() visits every entry.
        /// </summary>
        internal static readonly Dictionary<string, string> _cachePaths = new Dictionary<string, string>();

        internal static bool _sourceFileExistsWasCalled = false;

        public virtual string Cache(string sourceFile, string cachePath, bool dontDownload, out Task backgroundDownloadTask)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   sourceFile   : " + sourceFile);
            _logManager.WriteDebug("   cachePath    : " + cachePath);
            _logManager.WriteDebug("   dontDownload : " + dontDownload);
            // A null source still gets a lock name, hashed from the literal "null", and
            // CacheInternal then returns null for it. Keying the lock on the source path makes two
            // calls for the same source wait for each other.
            var sourceFileHash = _hashManager.HashString(sourceFile ?? "null");

            string resultFile = null;
            Task newBackgroundDownloadTask = null;
            MutexUtil.MutexLock("Global\\FileCache-" + sourceFileHash, FILECACHE_TIMEOUT, _logManager, () =>
            {
                resultFile = CacheInternal(sourceFile, cachePath, dontDownload, out newBackgroundDownloadTask);
                return;
            });

            // An out parameter cannot be assigned inside a lambda, so the task travels through a
            // local. The task may still be running after the lock is released, because
            // CacheInternal only starts it.
            backgroundDownloadTask = newBackgroundDownloadTask;

            return resultFile;
        }

        internal virtual string CacheInternal(string sourceFile, string cachePath, bool dontDownload, out Task backgroundDownloadTask)
        {
            // Set to null up front so every early return leaves it null. Only the changed-source
            // branch assigns a task.
            backgroundDownloadTask = null;
            if (string.IsNullOrEmpty(sourceFile))
            {
                _logManager.WriteWarning("sourceFile was not provided, done.");
                return null;
            }

            if (string.IsNullOrEmpty(cachePath))
            {
                _logManager.WriteDebug("cachePath was not provided, no caching to do, done.");
                return null;
            }

            // note cache paths
            if (!_cachePaths.ContainsKey(cachePath.ToLower()))
            {
                // Recording the folder lets a later Clean() in this process visit it even when it
                // is not one of DataPaths.CachePaths.
                _cachePaths.Add(cachePath.ToLower(), cachePath.ToLower());
            }

            _logManager.WriteDebug("sourceFile          : " + sourceFile);
            var cacheFile = GetCacheFile(sourceFile, cachePath);
            _logManager.WriteDebug("cacheFile           : " + cacheFile);
            // Only the source's file name is kept. Example: a source ending in app.vhdx with
            // cachePath c:\cache gives c:\cache\app.vhdx and c:\cache\app.vhdx.next, so sources
            // with the same name in different folders map to the same cache entry.
            var nextCacheFile = GetNextCacheFile(sourceFile, cachePath);
            _logManager.WriteDebug("nextCacheFile       : " + nextCacheFile);

            var cacheFileExists = TryExists(cacheFile);
            _logManager.WriteDebug("cacheFileExists     : " + cacheFileExists);

            var nextCacheFileExists = TryExists(nextCacheFile);
            _logManager.WriteDebug("nextCacheFileExists : " + nextCacheFileExists);

            // if nextCacheFile exists, copy into cacheFile, recalc values
            if (nextCacheFileExists)
            {
                // A .next file is a finished download left by an earlier background update, and
                // copying it over cacheFile makes it current. If the copy fails, the .next file is
                // kept and promotion is tried again on the next call.
                _logManager.WriteDebug("nextCacheFile exists, copying it to cacheFile");
                if (TryCopy(nextCacheFile, cacheFile))
                {
                    TryDelete(nextCacheFile);
                }

                // Existence is re-read with File.Exists rather than TryExists, so an error here
                // propagates out of Cache.
                cacheFileExists = _fileSystem.File.Exists(cacheFile);
                nextCacheFileExists = _fileSystem.File.Exists(nextCacheFile);
                _logManager.WriteDebug("cacheFileExists     : " + cacheFileExists);
                _logManager.WriteDebug("nextCacheFileExists : " + nextCacheFileExists);
            }

            // if cacheFileExists and dontDownload just return cacheFile
            if (cacheFileExists && dontDownload)
            {
                // With dontDownload set, the source is never checked, so a cached copy is returned
                // even if the source has changed or is gone.
                _logManager.WriteDebug("cacheFileExists and dontDownload is true, will just return cacheFile");
                AddToken(cacheFile);
                return cacheFile;
            }
            // if cacheFileExists is false and dontDownload then return null
            // this means that the caching logic somehow didnt work
            if (!cacheFileExists && dontDownload)
            {
                _logManager.WriteDebug("cacheFileExists is false and dontDownload is true, will return null (caching problem encountered?)");
                // remove token
                RemoveToken(cacheFile);

                // Removing this user's token keeps UsageCount from counting this user for a file
                // that is not there.
                return null;
            }

            // TryExists maps errors to false, so an unreachable source is treated as absent, and
            // an existing cached copy is still served by the branch below.
            var sourceFileExists = TryExists(sourceFile);
            _sourceFileExistsWasCalled = true;
            _logManager.WriteDebug("sourceFileExists    : " + sourceFileExists);

            // if both not found we are done
            if (!sourceFileExists && !cacheFileExists)
            {
                _logManager.WriteWarning("neither sourceFile nor cacheFile exist, done");

                // remove cache token
                RemoveToken(cacheFile);

                return null;
            }
            // source doesn't exist but cache does, this should be rare but can happen
            // in this case we should just use the cache file which is better than getting an unexpected resource not found
            else if (!sourceFileExists && cacheFileExists)
            {
                _logManager.WriteDebug("sourceFile doesnt exist, but cacheFile does, will use existing cached file");

                // add cache token
                AddToken(cacheFile);

                return cacheFile;
            }
            // if the cache doesn't exist, we have to download it, so use download sync
            else if (sourceFileExists && !cacheFileExists)
            {
                _logManager.WriteDebug("downloading sourceFile to cacheFile");
                // Download rethrows its failures. On error no token is added, the exception leaves
                // Cache, and the caller gets no path.
                Download(sourceFile, cacheFile);

                // add cache token
                AddToken(cacheFile);

                return cacheFile;
            }
            // evaluate whether to update the cache
            //  note that at this level, this code isnt concerned with logins, space used, caller options
            //    this code just needs to determine if the cacheFile is out of date or not
            else if (sourceFileExists && cacheFileExists)
            {
                _logManager.WriteDebug("sourceFileExists and cacheFileExists exist, evaluting whether to update cache");
                var sourceFileInfo = _fileSystem.File.GetInfo(sourceFile);
                var cacheFileInfo = _fileSystem.File.GetInfo(cacheFile);

                // The cache is stale when the sizes differ or the source was written later.
                // Example: source 1,200 bytes at 10:05 and cache 1,200 bytes at 10:00 give
                // sizeIsDifferent false, sourceIsNewer true, so fileChanged is true. If either
                // time is null, the lifted > yields false and only size decides.
                var sizeIsDifferent = sourceFileInfo.Length != cacheFileInfo.Length;
                var sourceIsNewer = sourceFileInfo.LastWriteTimeUtc?.Ticks > cacheFileInfo.LastWriteTimeUtc?.Ticks;
                var fileChanged = sizeIsDifferent || sourceIsNewer;

                _logManager.WriteDebug("sourceFileInfo.Size  : " + sourceFileInfo.Length);
                _logManager.WriteDebug("sourceFileInfo.Date  : " + sourceFileInfo.LastWriteTimeUtc);
                _logManager.WriteDebug("cacheFileInfo.Size   : " + cacheFileInfo.Length);
                _logManager.WriteDebug("cacheFileInfo.Date   : " + cacheFileInfo.LastWriteTimeUtc);
                _logManager.WriteDebug("sizeIsDifferent      : " + sizeIsDifferent);
                _logManager.WriteDebug("sourceIsNewer        : " + sourceIsNewer);
                _logManager.WriteDebug("fileChanged          : " + fileChanged);

                if (fileChanged)
                {
                    _logManager.WriteDebug("fileChanged is true, updating cache for next time");
                    // The current copy is still returned now. The fresh file goes to .next and is
                    // promoted by a later call, and the task is handed back unawaited.
                    backgroundDownloadTask = DownloadAsync(sourceFile, nextCacheFile);
                }
                else
                {
                    _logManager.WriteDebug("fileChanged is false, no need to update cache");
                }

                // add cache token
                AddToken(cacheFile);

                return cacheFile;
            }
            // if we get here something is wrong, end user wont have a cached file
            else
            {
                _logManager.WriteError("flaw in cache logic".ToUpper());

                // remove cache token
                RemoveToken(cacheFile);

                return null;
            }
        }

        public virtual void Clean()
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            // ensure an entry exists for every cache path ever possibly used
            foreach (var pathToClean in DataPaths.CachePaths)
            {
                // Lowercasing matches the key form CacheInternal stores, so a folder already
                // recorded is not added twice.
                var pathToCleanExpanded = Environment.ExpandEnvironmentVariables(pathToClean).ToLower();
                if (!_cachePaths.ContainsKey(pathToCleanExpanded))
                {
                    _cachePaths.Add(pathToCleanExpanded, pathToCleanExpanded);
                }
            }

            // clean all paths
            foreach (var cachePath in _cachePaths)
            {
                CleanPath(cachePath.Value.ToLower());
            }
        }

        public virtual void Clean(string cachePath)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name + " " + cachePath);
            // This overload cleans the given folder without recording it in _cachePaths.
            cachePath = Environment.ExpandEnvironmentVariables(cachePath).ToLower();

            CleanPath(cachePath);
        }

        internal virtual void CleanPath(string cachePath)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + ".Clean");
            _logManager.WriteDebug("   cachePath : " + cachePath);

            var hashedPath = _hashManager.HashString(cachePath ?? "null");

            // UsageCount builds its lock name the same way from its own cachePath argument. The
            // two therefore share a lock only when the strings match exactly, including case,
            // since this path is already lowercased.
            MutexUtil.MutexLock("Global\\FileCache-" + hashedPath, CLEAN_TIMEOUT, _logManager, () =>
                {
                    CleanInternal(cachePath);
                    return;
                });
        }

        /// <summary>
        /// Order matters: this user's untracked tokens are removed first, so a cached file whose
        /// last token was just deleted is removed in the same pass.
        /// </summary>
        protected virtual void CleanInternal(string cachePath)
        {
            if (string.IsNullOrEmpty(cachePath))
            {
                _logManager.WriteWarning("cachePath was not provided, done.");
                return;
            }

            // paths should be case insensitive, so just to be safe lets lower() this
            cachePath = cachePath.ToLower();

            // if the directory does not exist just quit
            if (!Directory.Exists(cachePath))
            {
                _logManager.WriteDebug("cachePath does not exist, done");
                return;
            }

            // remove token files that are not for this user
            RemoveUnusedTokenFilesForUser(cachePath, _computerInfo.Sid);

            // remove files without tokens
            RemoveCachedItemsWithoutTokens(cachePath);
        }

        public virtual void RemoveUnusedTokenFilesForUser(string cachePath, string sid)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   cachePath : " + cachePath);
            _logManager.WriteDebug("   sid       : " + sid);
            cachePath = cachePath.ToLower();

            // Only tokens carrying the current Sid are candidates; other users' tokens are never
            // deleted here. Example: c:\cache\app.vhdx.{sid}.token exists but no Cache call in
            // this process added it, so it is missing from usedTokenFiles and is deleted.
            var foundTokenFiles = Directory.GetFiles(cachePath, "*." + sid + ".token", SearchOption.TopDirectoryOnly).ToList().Select(x => x.ToLower()).ToList();
            // Tracked tokens are picked by prefix on the lowercased folder. Entries from other
            // folders that happen to match cannot cause deletions, because Except only removes
            // items from foundTokenFiles.
            var usedTokenFiles = _tokenFiles.Where(x => x.Key.StartsWith(cachePath)).Select(x => x.Key).ToList();
            // Except compares strings exactly, which is why both lists hold lowercased paths.
            var unusedTokenFiles = foundTokenFiles.Except(usedTokenFiles).ToList();

            _logManager.WriteDebug("foundTokenFiles : ");
            foundTokenFiles.ForEach(x => { _logManager.WriteDebug("   " + x); });
            _logManager.WriteDebug("usedTokenFiles : ");
            usedTokenFiles.ForEach(x => { _logManager.WriteDebug("   " + x); });
            _logManager.WriteDebug("unusedTokenFiles : ");
            unusedTokenFiles.ForEach(x => { _logManager.WriteDebug("   " + x); });

            if (unusedTokenFiles.Count == 0)
            {
                _logManager.WriteDebug("unusedTokenFiles.Count == 0, done");
                return;
            }

            var successfullyDeletedCount = 0;
            var failedDeletedCount = 0;
            foreach (var unusedTokenFile in unusedTokenFiles)
            {
                // Failures are counted and logged rather than thrown, so one undeletable token
                // does not stop the rest.
                if (TryDelete(unusedTokenFile))
                {
                    successfullyDeletedCount += 1;
                }
                else
                {
                    failedDeletedCount += 1;
                }
            }

            _logManager.WriteDebug("successfullyDeletedCount : " + successfullyDeletedCount);
            _logManager.WriteDebug("failedDeletedCount       : " + failedDeletedCount);
        }

        public virtual void RemoveCachedItemsWithoutTokens(string cachePath)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   cachePath : " + cachePath);
            cachePath = cachePath.ToLower();

            var foundAllFiles = Directory.GetFiles(cachePath, "*", SearchOption.TopDirectoryOnly).ToList().Select(x => x.ToLower()).ToList();
            var foundTokenFiles = foundAllFiles.Where(x => x.EndsWith(".token")).ToList();
            // Token files are markers, and a .next file may still be a download in progress, so
            // neither is treated as cached content.
            var cachedFiles = foundAllFiles.Where(x => !x.EndsWith(".token") && !x.EndsWith(".next")).ToList();   // ignore .next (possibly active download tmp file)

            if (cachedFiles.Count == 0)
            {
                _logManager.WriteDebug("nonTokenFiles.Count == 0, done");
                return;
            }

            var successfullyDeletedCount = 0;
            var failedDeletedCount = 0;
            _logManager.WriteDebug("cachedFiles : ");
            foreach (var cachedFile in cachedFiles)
            {
                // A cached file is kept while any token from any user starts with its full path.
                // Example: c:\cache\app.vhdx beside c:\cache\app.vhdx.{sid}.token gives a count of
                // 1 and is kept; with no token it is deleted.
                int tokenCountForFile = foundTokenFiles.Count(x => x.StartsWith(cachedFile ?? ""));
                _logManager.WriteDebug("   " + cachedFile + " | tokens : " + tokenCountForFile);

                if (tokenCountForFile == 0)
                {
                    if (TryDelete(cachedFile))
                    {
                        successfullyDeletedCount += 1;
                    }
                    else
                    {
                        failedDeletedCount += 1;
                    }
                }
            }
            _logManager.WriteDebug("successfullyDeletedCount : " + successfullyDeletedCount);
            _logManager.WriteDebug("failedDeletedCount       : " + failedDeletedCount);
        }

        public virtual int UsageCount(string file, string cachePath)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   file      : " + file);
            _logManager.WriteDebug("   cachePath : " + cachePath);
            var cachePathToHash = _hashManager.HashString(cachePath ?? "null");

            int count = 0;
            // The lock is keyed on the cache folder, not on the file being counted.
            MutexUtil.MutexLock("Global\\FileCache-" + cachePathToHash, FILECACHE_TIMEOUT, _logManager, () =>
                {
                    count = UsageCountInternal(file, cachePath);
                    return;
                });

            _logManager.WriteDebug("count : " + count);
            return count;
        }

        public virtual int UsageCountInternal(string file, string cachePath)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   file      : " + file);
            _logManager.WriteDebug("   cachePath : " + cachePath);

            if (string.IsNullOrEmpty(file))
            {
                _logManager.WriteWarning("file was not provided, done.");
                return 0;
            }
            if (string.IsNullOrEmpty(cachePath))
            {
                _logManager.WriteWarning("cachePath was not provided, done.");
                return 0;
            }

            // paths should be case insensitive, so just to be safe lets lower() this
            cachePath = cachePath.ToLower();

            var filename = _fileSystem.Path.GetFileName(file);
            // Counts tokens from every Sid for this file name, which gives the number of users
            // holding it. Example: two users' tokens plus app.vhdx.next give 2, because the .next
            // file fails the .token check. Directory.GetFiles throws for a missing folder, and
            // that exception is not caught here.
            var count = Directory.GetFiles(cachePath, filename + ".*", SearchOption.TopDirectoryOnly)
                .ToList()
                .Where(x => x.EndsWith(".token")).ToList()
                .Count();

            return count;
        }

        protected virtual void AddToken(string cacheFile)
        {
            // The folder is created when missing so the token can be written even if nothing else
            // exists there yet.
            string cacheFilePath = Path.GetDirectoryName(cacheFile);
            if (!Directory.Exists(cacheFilePath))
            {
                Directory.CreateDirectory(cacheFilePath);
            }

            var tokenFilename = GetTokenFilename(cacheFile, false);
            // The full path is lowercased to match the keys that RemoveUnusedTokenFilesForUser
            // compares against.
            var tokenFile = Path.Combine(cacheFilePath, tokenFilename).ToLower();

            // track token files
            if (!_tokenFiles.ContainsKey(tokenFile))
            {
                // The token is registered even if its file already exists, so a token left by an
                // earlier session counts as in use and survives Clean.
                _tokenFiles.Add(tokenFile, tokenFile);
            }

            if (!File.Exists(tokenFile))
            {
                _logManager.WriteDebug("creating token '" + tokenFilename + "'");
                // The text is the local time. Only the file's existence is used by the code here.
                File.WriteAllText(tokenFile, DateTime.Now.ToLongTimeString());
            }
        }

        protected virtual void RemoveToken(string cacheFile)
        {
            string cacheFilePath = Path.GetDirectoryName(cacheFile);
            // If the folder is gone, neither the in-memory entry nor any file is touched.
            if (!Directory.Exists(cacheFilePath))
            {
                return;
            }

            var tokenFilename = GetTokenFilename(cacheFile, false);
            var tokenFile = Path.Combine(cacheFilePath, tokenFilename).ToLower();

            if (_tokenFiles.ContainsKey(tokenFile))
            {
                _tokenFiles.Remove(tokenFile);
            }

            if (File.Exists(tokenFile))
            {
                _logManager.WriteDebug("deleting token '" + tokenFilename + "'");
                File.Delete(tokenFile);
            }
        }

        private string GetCacheFile(string sourceFile, string cachePath)
        {
            var sourceFilename = _fileSystem.Path.GetFileName(sourceFile);
            var cacheFile = _fileSystem.Path.Combine(cachePath, sourceFilename);
            return cacheFile;
        }

        private string GetNextCacheFile(string sourceFile, string cachePath)
        {
            var sourceFilename = _fileSystem.Path.GetFileName(sourceFile);
            // This .next suffix is the one CacheInternal promotes and
            // RemoveCachedItemsWithoutTokens skips.
            var nextCacheFile = _fileSystem.Path.Combine(cachePath, sourceFilename + ".next");
            return nextCacheFile;
        }

        /// <summary>
        /// returns file.{SID}.token (false) or GLOB file.*.token (true)
        /// </summary>
        private string GetTokenFilename(string file, bool forSearch)
        {
            var filename = Path.GetFileName(file);
            var sid = forSearch ? "*" : _computerInfo.Sid;
            var tokenFilename = filename + "." + sid + ".token";
            return tokenFilename;
        }

        protected virtual void Download(string sourceFile, string destinationFile)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   sourceFile      : " + sourceFile);
            _logManager.WriteDebug("   destinationFile : " + destinationFile);
            try
            {
                var destinationFilePath = _fileSystem.Path.GetDirectoryName(destinationFile);
                if (!_fileSystem.Directory.Exists(destinationFilePath))
                {
                    _fileSystem.Directory.CreateDirectory(destinationFilePath);
                }

                // Data goes to a .download sibling and is then moved, so the final name appears
                // only once the download has completed. A leftover .download file from a failed
                // run is deleted first. These local steps use System.IO directly, so the
                // destination must be a local path.
                var downloadFile = destinationFile + ".download";
                if (File.Exists(downloadFile))
                {
                    File.Delete(downloadFile);
                }

                _logManager.WriteDebug("downloading");
                _fileSystem.File.Download(sourceFile, downloadFile, true);
                _logManager.WriteDebug("renaming .download file");
                // File.Move does not overwrite and throws if the destination exists. CacheInternal
                // calls Download only when the cache file was absent.
                File.Move(downloadFile, destinationFile);

                _logManager.WriteDebug("download complete");
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("Download error " + e.GetType().Name + " " + e.Message);
                throw;
            }
        }

        protected virtual Task DownloadAsync(string sourceFile, string destinationFile)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   sourceFile      : " + sourceFile);
            _logManager.WriteDebug("   destinationFile : " + destinationFile);
            // The mutex taken in Cache is released once CacheInternal returns, so this work runs
            // outside it.
            return Task.Run(() =>
                {
                    try
                    {
                        var destinationFilePath = _fileSystem.Path.GetDirectoryName(destinationFile);
                        if (!_fileSystem.Directory.Exists(destinationFilePath))
                        {
                            _fileSystem.Directory.CreateDirectory(destinationFilePath);
                        }

                        var downloadFile = destinationFile + ".download";
                        if (File.Exists(downloadFile))
                        {
                            File.Delete(downloadFile);
                        }

                        _logManager.WriteDebug("begin downloading async");
                        _fileSystem.File.Download(sourceFile, downloadFile, true);
                        _logManager.WriteDebug("renaming .download file");
                        // Here the destination is the .next file. If one is already present, the
                        // move throws and the failure is only logged.
                        File.Move(downloadFile, destinationFile);

                        _logManager.WriteDebug("download async complete");
                        _logManager.WriteDebug("finished downloading async");
                    }
                    catch (Exception e)
                    {
                        _logManager.WriteWarning("DownloadAsync error " + e.GetType().Name + " " + e.Message);
                        // Swallowing error so as not to have the task fault
                    }
                    return;
                });
        }

        protected virtual bool TryCopy(string sourceFile, string destinationFile)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   sourceFile      : " + sourceFile);
            _logManager.WriteDebug("   destinationFile : " + destinationFile);
            try
            {
                var destinationFilePath = _fileSystem.Path.GetDirectoryName(destinationFile);
                if (!_fileSystem.Directory.Exists(destinationFilePath))
                {
                    _fileSystem.Directory.CreateDirectory(destinationFilePath);
                }

                // Copying with overwrite lets a promoted .next file replace the existing cache
                // file.
                _fileSystem.File.Copy(sourceFile, destinationFile, true);
                return true;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("error trying to copy '" + sourceFile + "' '" + destinationFile + "'.  " + e.GetType().Name + " " + e.Message);
                return false;
            }
        }

        protected virtual bool TryDelete(string file)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   file : " + file);
            try
            {
                if (!_fileSystem.File.Exists(file))
                {
                    // A missing file counts as deleted, so callers' success counts include files
                    // that were already gone.
                    return true;
                }

                _fileSystem.File.Delete(file);
                return true;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("error trying to delete '" + file + "'.  " + e.GetType().Name + " " + e.Message);
                return false;
            }
        }

        protected virtual bool TryExists(string file)
        {
            _logManager.WriteDebug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name);
            _logManager.WriteDebug("   file : " + file);

            try
            {
                return _fileSystem.File.Exists(file);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("error trying exists '" + file + "'.  " + e.GetType().Name + " " + e.Message);
                // Any error reads as "does not exist", which sends CacheInternal down the
                // absent-file branches.
                return false;
            }
        }
    }
}
