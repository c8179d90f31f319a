/*
 * Wraps a FileSystemWatcher that is created only when the first handler subscribes to
 * FolderChanged, and raises FolderChanged for changed or deleted entries matching the filter.
 * Change events are deduplicated by comparing each file's last write time, in ticks, with the
 * value stored for that path. Deletions remove the stored value. Both handlers lock the instance,
 * so the dictionary and the callbacks never run concurrently.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public class FolderWatcher
    {
        /// <summary>
        /// Full path to the last write time in ticks that has already been reported. OnChanged
        /// fills it, and deletes remove entries.
        /// </summary>
        private readonly Dictionary<string, long> _fileAndTicks = new Dictionary<string, long>();
        private readonly string _filter;
        private readonly string _path;
        private FileSystemWatcher _fileSystemWatcher;
        private EventHandler _folderChanged;

        public FolderWatcher(string path, string filter)
        {
            _path = path;
            _filter = filter;
        }

        public event EventHandler FolderChanged
        {
            add
            {
                // A watcher is built only when there are no subscribers yet and a path is set.
                // With an empty path, handlers are stored but never raised.
                if (_folderChanged == null && !string.IsNullOrEmpty(_path))
                {
                    _fileSystemWatcher = new FileSystemWatcher();
                    _fileSystemWatcher.Path = _path;
                    _fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                                                      NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                    _fileSystemWatcher.Filter = _filter;
                    _fileSystemWatcher.Changed += OnChanged;
                    _fileSystemWatcher.Deleted += OnDeleted;
                    _fileSystemWatcher.EnableRaisingEvents = true;
                }
                _folderChanged += value;
            }
            remove
            {
                _folderChanged -= value;
                // Once the last handler is removed, the watcher stops raising events but the
                // object is kept.
                if (_folderChanged == null && _fileSystemWatcher != null)
                {
                    _fileSystemWatcher.EnableRaisingEvents = false;
                }
            }
        }

        private void OnChanged(object source, FileSystemEventArgs args)
        {
            // For some reason I'm getting multiple "Change" events.  So check the ticks between them
            lock (this)
            {
                long newTick;
                try
                {
                    if (File.Exists(args.FullPath))
                    {
                        newTick = new FileInfo(args.FullPath).LastWriteTimeUtc.Ticks;
                    }
                    else
                    {
                        newTick = 0;
                    }
                }
                catch
                {
                    // A missing or unreadable file counts as 0 ticks.
                    newTick = 0;
                }
                _fileAndTicks.TryGetValue(args.FullPath, out var oldTick);
                // 100000 ticks is 10 ms. For example, a first change at tick T, with no stored
                // entry so oldTick is 0, is reported and stored. A repeat event with the same
                // write time differs by 0 and is ignored.
                if (Math.Abs(newTick - oldTick) < 100000)
                {
                    return;
                }
                if (args.ChangeType == WatcherChangeTypes.Deleted)
                {
                    if (_fileAndTicks.ContainsKey(args.FullPath))
                    {
                        _fileAndTicks.Remove(args.FullPath);
                    }
                }
                else
                {
                    _fileAndTicks[args.FullPath] = newTick;
                }
                _folderChanged?.Invoke(this, args);
            }
        }

        private void OnDeleted(object source, FileSystemEventArgs args)
        {
            lock (this)
            {
                if (_fileAndTicks.ContainsKey(args.FullPath))
                {
                    _fileAndTicks.Remove(args.FullPath);
                }
                // Deletions are reported without any tick check.
                _folderChanged?.Invoke(this, args);
            }
        }
    }
}
