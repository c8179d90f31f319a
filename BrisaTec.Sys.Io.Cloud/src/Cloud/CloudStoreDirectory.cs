using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrisaTec.Sys.Io.Cloud.Cloud
{
    /// <summary>
    /// Folder calls on one cloud store. A folder is a key prefix ending in "/": it exists while
    /// any object lies under it (or its bucket, for a bucket path); creating one writes an empty
    /// marker object named after it. Results are full paths with the caller's protocol.
    /// </summary>
    public class CloudStoreDirectory : ICloudDirectory
    {
        internal CloudStore Store;
        protected readonly ILog Log;

        internal CloudStoreDirectory(CloudStore store, ILog log)
        {
            Store = store;
            Log = log;
        }

        /// <summary>
        /// Copies every object under the folder to the local folder, keeping the folders below.
        /// </summary>
        public void Download(string sourcePath, string destPath)
        {
            CPath.Parse(sourcePath, out _, out string bucket, out string key);
            // The prefix ends in "/" (or is empty for the bucket root), so folder "a/b" never also
            // takes in "a/bc".
            string prefix = Prefix(key);
            Log?.Debug("download folder '" + sourcePath + "' to '" + destPath + "'");
            // The folder's own marker is skipped, because its relative name would be empty.
            foreach (StoreObject item in Store.List(bucket, prefix, true).Where(x => x.Key != prefix))
            {
                // Key parts become local path parts: key "p/x/y.txt" under prefix "p/" goes to
                // destPath\x\y.txt.
                string local = System.IO.Path.Combine(new[] { destPath }.Concat(item.Key.Substring(prefix.Length).Split('/')).ToArray());
                // This is done before the marker check, so that a subfolder kept only by its
                // marker ("p/x/") is still created locally.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(local));
                if (item.Key.EndsWith("/"))
                {
                    continue;
                }
                using (Stream reader = Store.OpenRead(bucket, item.Key))
                using (Stream writer = System.IO.File.Create(local))
                {
                    reader.CopyTo(writer);
                }
            }
        }

        public void CreateDirectory(string path)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            // A bucket root needs no marker, so nothing is written for it.
            if (key.Trim('/') != "")
            {
                Store.Write(bucket, Prefix(key), new MemoryStream());
            }
        }

        public void Delete(string path)
        {
            Delete(path, false);
        }

        /// <summary>
        /// Without recursive, only an empty folder (its marker alone) may be deleted.
        /// </summary>
        public void Delete(string path, bool recursive)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            // The listing is recursive even without the recursive flag, so the emptiness check
            // sees objects at every depth.
            List<StoreObject> items = Store.List(bucket, Prefix(key), true);
            // The marker alone is allowed. A folder with neither marker nor objects lists nothing,
            // so it is deleted without error.
            if (!recursive && items.Any(x => x.Key != Prefix(key)))
            {
                throw new IOException("The directory '" + path + "' is not empty.");
            }
            // Objects go one by one. If a delete throws, the objects after it stay.
            foreach (StoreObject item in items)
            {
                Store.Delete(bucket, item.Key);
            }
        }

        public bool Exists(string path)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            // A bucket path exists along with its bucket, even when the bucket is empty.
            if (key.Trim('/') == "")
            {
                return Store.BucketExists(bucket);
            }
            // Any object, marker or subfolder directly under the prefix is enough, so one level
            // suffices.
            return Store.List(bucket, Prefix(key), false).Count > 0;
        }

        public string[] GetDirectories(string path) => GetDirectories(path, "*");

        public string[] GetDirectories(string path, string searchPattern) => GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            string prefix = Prefix(key);
            IEnumerable<string> folders;
            if (searchOption == SearchOption.TopDirectoryOnly)
            {
                // With a delimiter the store reports subfolders as IsPrefix keys ending in "/".
                // The slash is trimmed before matching.
                folders = Store.List(bucket, prefix, false).Where(x => x.IsPrefix).Select(x => x.Key.TrimEnd('/'));
            }
            else
            {
                // Every folder level between the prefix and each object.
                folders = Store.List(bucket, prefix, true)
                    .SelectMany(x => Parents(x.Key.Substring(prefix.Length)).Select(p => prefix + p));
            }
            // Many objects share parent folders, hence Distinct.
            return Matching(path, bucket, folders.Distinct(), searchPattern);
        }

        public string[] GetFiles(string path) => GetFiles(path, "*");

        public string[] GetFiles(string path, string searchPattern) => GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            CPath.Parse(path, out _, out string bucket, out string key);
            // Markers (keys ending in "/") and prefix entries are folders, not files.
            IEnumerable<string> files = Store.List(bucket, Prefix(key), searchOption == SearchOption.AllDirectories)
                .Where(x => !x.IsPrefix && !x.Key.EndsWith("/"))
                .Select(x => x.Key);
            return Matching(path, bucket, files, searchPattern);
        }

        public FileAttributes GetAttributes(string path)
        {
            // Called for its throw: a missing folder raises DirectoryNotFoundException.
            GetInfo(path);
            return FileAttributes.Directory;
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            // Attributes cannot be stored, so this only checks that the folder exists.
            GetInfo(path);
        }

        /// <summary>
        /// The creation time is that of the oldest object under the folder.
        /// </summary>
        public FsDirectoryInfo GetInfo(string path)
        {
            if (!Exists(path))
            {
                throw new DirectoryNotFoundException("Could not find a part of the path '" + path + "'.");
            }
            CPath.Parse(path, out _, out string bucket, out string key);
            // Min over nullable times skips nulls. An empty bucket, or objects without times, give
            // null.
            DateTime? created = Store.List(bucket, Prefix(key), true).Min(x => x.LastModified);
            return new FsDirectoryInfo { FullName = path.TrimEnd('/', '\\'), CreationTimeUtc = created };
        }

        public string GetRegion(string path)
        {
            CPath.Parse(path, out _, out string bucket, out _);
            return Store.Region(bucket);
        }

        public List<string> GetBuckets(string path)
        {
            return Store.Buckets();
        }

        private static string Prefix(string key)
        {
            key = key.Trim('/');
            return key == "" ? "" : key + "/";
        }

        /// <summary>
        /// Every folder level above the last part: "x/y/z.txt" gives "x" and "x/y", marker "x/"
        /// gives "x", and a key without "/" gives none.
        /// </summary>
        private static IEnumerable<string> Parents(string relativeKey)
        {
            string[] parts = relativeKey.Split('/');
            for (int i = 1; i < parts.Length; i++)
            {
                yield return string.Join("/", parts.Take(i));
            }
        }

        /// <summary>
        /// Keeps the keys whose last part matches the pattern (* and ?, ignoring case) and turns
        /// them into full paths.
        /// </summary>
        private static string[] Matching(string path, string bucket, IEnumerable<string> keys, string searchPattern)
        {
            // Only * and ? are wildcards, and every other character matches literally. "*.csv"
            // becomes "^.*\.csv$". A null pattern matches everything.
            Regex regex = new Regex("^" + Regex.Escape(searchPattern ?? "*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            string protocol = path.Substring(0, 2);
            // Only the last key part is matched, as for a local search pattern.
            return keys.Where(k => regex.IsMatch(k.Substring(k.LastIndexOf('/') + 1)))
                .Select(k => CPath.Build(protocol, bucket, k))
                .ToArray();
        }
    }
}
