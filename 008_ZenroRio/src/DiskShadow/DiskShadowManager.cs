/*
 * Presents remote-backed files as local stub files by running a file-system filter and answering
 * its callbacks from a path-keyed collection of disk shadows. The constructor configures and
 * starts the filter once. Add creates the stub file and registers filter rules for its directory
 * in long and short form, and Delete undoes both. When the system asks a shadowed file's size,
 * through a directory listing or a size query, the callbacks substitute the shadow's RemoteSize.
 * Reads are served from the shadow's memory cache or its Read method instead of the empty stub.
 * The collection is shared between the public methods and the filter's callback threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using callback.CBFSFilter;
using log4net;
using NonBlocking;
using ZenroRio.Exceptions;
using ZenroRio.Properties;
using ZenroRio.Util;

namespace ZenroRio.DiskShadow
{
    public class DiskShadowManager : IDiskShadowManager, IDisposable
    {
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keyed by the local stub path, compared case-insensitively, so a callback that reports a
        /// path in different case still finds its shadow. A concurrent dictionary is used because
        /// the filter callbacks read it while Add and Delete change it.
        /// </summary>
        private readonly ConcurrentDictionary<string, IDiskShadow> _diskShadows = new ConcurrentDictionary<string, IDiskShadow>(StringComparer.OrdinalIgnoreCase);
        private readonly Cbfilter _filter = new Cbfilter();

        /// <summary>
        /// Named, system-wide mutex that the constructor only waits on; it blocks here just while
        /// some other holder of the same name keeps it.
        /// </summary>
        private readonly System.Threading.Mutex _installMutex = new System.Threading.Mutex(false, "BrisatecDriverInstall");
        private static readonly string ProductName = "{5ed1aff4-08ee-4f5d-81c9-fc8bf16be0f2}";

        /// <summary>
        /// advancedStreamContextHandling only chooses between two pairs of filter settings; the
        /// rest of the setup is the same. The callbacks are attached before StartFilter, so no
        /// request arrives without a handler.
        /// </summary>
        public DiskShadowManager(bool advancedStreamContextHandling)
        {

            _filter.RuntimeLicense = "YOUR_CBFS_FILTER_RUNTIME_LICENSE";
            _filter.Initialize(ProductName);

            Logger.Debug("Waiting for driver infrastructure to be initialized.");
            // WaitOne has no timeout and blocks until the mutex is free. It is released at once
            // because only the wait matters here, not holding the mutex.
            if (_installMutex.WaitOne())
            {
                _installMutex.ReleaseMutex();
            }
            Logger.Debug("Driver infrastructure initialized.");

            _filter.Config("LoggingEnabled=false");
            // Lets the read callback fill the request buffer itself with Marshal.Copy.
            _filter.Config("ModifiableReadWriteBuffers=True");
            

            if (advancedStreamContextHandling)
            {
                Logger.Info("Advanced stream context handling is enabled.");
                 _filter.Config("PrepareFilesOnlyOnOpen=True");
                    _filter.Config("SkipPreparingFilesWithNoRules=True");
            }
            else
            {
                Logger.Info("Advanced stream context handling is disabled.");
                _filter.Config("PrepareFilesOnlyOnOpen=False");
                 _filter.Config("SkipPreparingFilesWithNoRules=False");
            }

            _filter.OnBeforeReadFile += ReadFileCallback;
            _filter.OnAfterGetFileSizes += GetFileSizesCallback;
            _filter.OnAfterEnumerateDirectory += EnumerateDirectoryCallback;

            _filter.ProcessCachedIORequests = true;
            _filter.StartFilter((int) Settings.Default.IoOperationTimeoutMs);
        }

        public bool Add(IDiskShadow shadow)
        {
            Logger.Info($"Request to add disk shadow with path: {shadow.LocalPath}. Kind: {shadow.Kind}. Checking shadow collection.");

            // A found entry whose stub file no longer exists is treated as stale: it is removed
            // and the add goes on. If the stub still exists, the add is refused with false.
            _diskShadows.TryGetValue(shadow.LocalPath, out var existingShadow);

            if (existingShadow != null)
            {
                Logger.Error($"Disk shadow with the path: {shadow.LocalPath} already under management.");
                
                if (File.Exists(shadow.LocalPath))
                {
                    Logger.Info("File exists on file system.");
                    return false;
                } 

                Logger.Info($"File path: {shadow.LocalPath} does not exist. Assuming incorrect state information.");

                var result = _diskShadows.TryRemove(shadow.LocalPath, out _);
                Logger.Info($"Remove from collection result: {result}.");
                
            }
            
            // TryAdd can still fail if another thread added the same path after the check above.
            if (!_diskShadows.TryAdd(shadow.LocalPath, shadow))
            {
                Logger.Error($"Failed to add disk shadow with path: {shadow.LocalPath} to the collection.");

                return false;
            }

            Logger.Info($"Adding disk shadow with path: {shadow.LocalPath}. Kind: {shadow.Kind}.");

            var path = Path.GetDirectoryName(shadow.LocalPath);

            // Short form of the directory, so that requests naming the short path are filtered
            // too. The code below treats an empty result, or one equal to the long path, as having
            // no separate short form.
            var shortPath = FsPath.GetShortPath(path);
            
            if (string.IsNullOrEmpty(path))
            {
                throw new ZenroRioException("Failed to get directory name for path: " + shadow.LocalPath);
            }

            Directory.CreateDirectory(path);

            if (!File.Exists(shadow.LocalPath))
            {
                Logger.Debug($"Creating stub file at path: {shadow.LocalPath}");
                // File.Create returns an open stream, and the using block closes it at once. This
                // leaves a zero-length stub whose reported size the callbacks replace.
                using (File.Create(shadow.LocalPath))
                {
                }
                Logger.Debug("Stub file created.");
            }

            // Example: for C:\data\a.bin, path is C:\data and mask is C:\data\*. Rules go on both
            // the directory itself and its contents.
            var mask = path + "\\*";
            var shortMask = shortPath + "\\*";

            Logger.Debug($"Adding filter rule for mask: {mask} and {shortMask} (if required).");

            // A failed rule is only logged, and Add still returns true. All four rules use the
            // same arguments, and Delete removes them by passing -1 for each.
            if (!_filter.AddFilterRule(path, 0, 142606352L, 8192L))
            {
                Logger.Error($"Failed to add callback for directory: {path}.");
            }

            if (!_filter.AddFilterRule(mask, 0, 142606352L, 8192L))
            {
                Logger.Error($"Failed to add callback for directory: {mask}.");
            }

            // Short-path rules are added only when a distinct short form exists, so the same rule
            // isn't added twice.
            if (!string.IsNullOrEmpty(shortPath) && !shortPath.Equals(path, StringComparison.OrdinalIgnoreCase))
            {
                if (!_filter.AddFilterRule(shortMask, 0, 142606352L, 8192L))
                {
                    Logger.Error($"Failed to add callback for directory: {shortMask}.");
                }

                if (!_filter.AddFilterRule(shortPath, 0, 142606352L, 8192L))
                {
                    Logger.Error($"Failed to add callback for directory: {shortPath}.");
                }
            }

            Logger.Info($"Successfully added disk shadow with path: {shadow.LocalPath}. Kind: {shadow.Kind}.");

            return true;
        }

        public bool Delete(string localPath)
        {
            Logger.Info($"Request to delete shadow with path: {localPath}.");
            _diskShadows.TryGetValue(localPath, out var shadow);

            if (shadow == null)
            {
                Logger.Info($"Didn't find shadow matching path: {localPath} to remove.");
                return false;
            }

            // The shadow is disposed before its rules and stub file are removed.
            if (shadow is IDisposable disp)
            {
                Logger.Debug($"Disposing shadow for path: {shadow.LocalPath}.");
                disp.Dispose();
            }

            var shadowDir = Path.GetDirectoryName(localPath);

            var shadowShortDir = FsPath.GetShortPath(shadowDir);

            // Rules are removed for the directory and the "*" mask that Add registered, unless
            // another shadow in the same directory still relies on them.
            var rule = shadowDir + "\\*";
            var shortRule = shadowShortDir + "\\*";

            // Example: with C:\d\a and C:\d\b both managed, deleting a leaves the rules for C:\d
            // in place because b still matches. localPath itself is excluded because its entry is
            // still in the collection at this point.
            var dirShared = _diskShadows.Keys.Any(k =>
                !string.Equals(k, localPath, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(Path.GetDirectoryName(k), shadowDir, StringComparison.OrdinalIgnoreCase));

            if (!dirShared)
            {
                _filter.DeleteFilterRule(rule, -1, -1, -1);
                _filter.DeleteFilterRule(shadowDir, -1, -1, -1);

                if (!string.IsNullOrEmpty(shadowShortDir) && !shadowShortDir.Equals(shadowDir, StringComparison.OrdinalIgnoreCase))
                {
                   _filter.DeleteFilterRule(shortRule, -1, -1, -1);
                   _filter.DeleteFilterRule(shadowShortDir, -1, -1, -1);
                }
            }
           

            // An IOException, such as one raised while the stub is still open, is logged and
            // ignored, so the entry is still removed. Other exceptions propagate before the
            // removal.
            try
            {
                Logger.Debug($"Deleting stub file: {localPath}");
                File.Delete(localPath);
                Logger.Debug($"Local path: {localPath} deleted.");
            }
            catch (IOException ex)
            {
                Logger.Debug(
                    $"Could not delete local path: {localPath}. Error: {ex}");
            }

            var removed = _diskShadows.TryRemove(localPath, out _);
            if (removed == false)
            {
                Logger.Error($"Couldn't clear out disk shadow for path: {localPath}.");
            }
            else
            {
                Logger.Info($"Removed disk shadow for path: {localPath}.");
            }

            // Returns true whenever a shadow was found, whether or not TryRemove succeeded.
            return true;
        }

        public void Dispose()
        {
            // Calls Delete for each shadow, which removes its filter rules, stub file and entry
            // while the loop runs.
            foreach (var shadow in _diskShadows.Values)
            {
                Logger.Debug($"Deleting shadow: {shadow.RemotePath} of Kind: {shadow.Kind}");

                if (shadow is IDisposable disp)
                {
                    disp.Dispose();
                }

                Delete(shadow.LocalPath);
                Logger.Debug("Shadow deleted.");
            }
        }

        public List<IDiskShadow> List()
        {
            // Returns a copy, so later Add or Delete calls don't change the returned list.
            return _diskShadows.Values.ToList();
        }

        /// <summary>
        /// Return the size of the file we are wanting to make shadow of in the local file system.
        /// </summary>
        private void EnumerateDirectoryCallback(object sender, CbfilterAfterEnumerateDirectoryEventArgs args)
        {
            var directoryName = args.DirectoryName;
            var fileName = args.FileName;

            // Any exception is logged and swallowed, so the listing entry keeps the size the file
            // system gave it.
            try
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Enumerate directory: {directoryName}. File: {fileName}.");
                }

                // Path key for shadow lookup
                var pathKey = Path.Combine(directoryName, fileName);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Path key: {pathKey}. Current shadow count: {_diskShadows.Count}.");
                }

                // The directory plus the file name rebuilds the full-path key that Add stored.
                // Only listed entries matching a shadow get their size replaced.
                _diskShadows.TryGetValue(pathKey, out var found);

                if (found == null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Didn't find shadow with key: {pathKey}.");
                    }
                    return;
                }

                Logger.Debug($"Enumerate directory for path: {pathKey}. Size: {found.RemoteSize}");
                args.Size = found.RemoteSize;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in handling enum callback: {ex}.");
            }
        }

        private void GetFileSizesCallback(object sender, CbfilterAfterGetFileSizesEventArgs args)
        {
            var filename = args.FileName;
            Logger.Debug($"Got get sizes callback for file: {filename}");

            // FileName is used directly as the key, and unmatched files keep the size the file
            // system reported. Unlike the other two callbacks, this one has no try/catch.
            _diskShadows.TryGetValue(filename, out var found);

            if (found == null)
            {
                return;
            }

            Logger.Debug($"Setting EOF to be: {found.RemoteSize} for path: {found.LocalPath}");
            args.Size = found.RemoteSize;
        }

        private void ReadFileCallback(object sender, CbfilterBeforeReadFileEventArgs args)
        {
            var filename = args.FileName;
            var position = args.Position;
            var bufferLength = args.BufferLength;
            var bytesToRead = args.BytesToRead;

            var sw = new Stopwatch();

            try
            {

                sw.Start();

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Reading file: {filename}. Offset: {position}. Buffer Size: {bufferLength}. To Read: {bytesToRead}.");
                }

                // Requests for files with no shadow return with ProcessRequest untouched, leaving
                // the filter's handling of the request unchanged.
                _diskShadows.TryGetValue(filename, out var found);

                if (found == null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"No shadow for path: {filename}");
                    }
                    return;
                }

                // Blocks are cached per exact offset and length, e.g. key 4096:8192. A request at
                // the same offset with a different length misses the cache.
                var cacheKey = $"{position}:{bytesToRead}";
                
                var memcacheBlock = found.MemCache.GetBlock(cacheKey);

                if (memcacheBlock != null)
                {
                    // Copies the cached block's full length into the request buffer.
                    // ProcessRequest false keeps the request from reaching the empty stub, and
                    // ResultCode 0 reports success.
                    Marshal.Copy(memcacheBlock.Data, 0, args.Buffer, memcacheBlock.Data.Length);
                    args.ProcessRequest = false;
                    args.ResultCode = 0;
                    return;
                }

                var results = found.Read(position, bytesToRead);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Read operation complete. Result length: {results.ReadCount}. " +
                                 $"Eof: {results.Eof}");
                }

                // A read error that is not end of file completes the request with a read fault
                // code and no data.
                if (results.ReadError && !results.Eof)
                {
                    Logger.Warn("Detected read error. Request will fail.");
                    args.ResultCode = 30; // ERROR_READ_FAULT
                    args.ProcessRequest = false;
                    return;
                }

                // return eof
                if (results.Eof)
                {
                    // EOF takes precedence: in this case no data is copied or cached, and only the
                    // EOF code is returned.
                    args.ResultCode = 38; // ERROR_HANDLE_EOF
                }
                else if (results.ReadCount > 0)
                {
                    // Only non-empty reads that are neither errors nor EOF are cached, under the
                    // same position:length key checked above. The whole Data array is cached,
                    // while only ReadCount bytes are copied to the buffer.
                    found.MemCache.AddBlock(cacheKey, new VirtFsService.Common.Caching.Block {Data = results.Data});

                    Marshal.Copy(results.Data, 0, args.Buffer, (int) results.ReadCount);
                }

                // A zero-length read that is neither an error nor EOF still completes here with no
                // data and never passes through to the stub.
                args.ProcessRequest = false;
            }
            catch (Exception ex)
            {
                // If an exception is thrown, the request is completed with a read fault code
                // instead of falling through to the stub file.
                Logger.Error($"I/O error attempting to read file: {filename}. Error: {ex}");
                args.ResultCode = 30; // ERROR_READ_FAULT
                args.ProcessRequest = false;
            }

               // Timing is stopped and logged after the normal path and after the catch, but not
               // after the early returns inside the try.
               sw.Stop();

               if (Logger.IsDebugEnabled)
               {
                   Logger.Debug($"Total elapsed time to fulfill request: {sw.ElapsedMilliseconds} ms.");
               }

        }

        private void WriteFileCallback(object sender, CbfilterBeforeWriteFileEventArgs args)
        {
            // no op. not yet supported.
            Logger.Warn("Write is not supported.");
        }
    }
}
