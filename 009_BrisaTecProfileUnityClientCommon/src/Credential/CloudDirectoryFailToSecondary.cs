/*
 * Presents one ICloudDirectory over two cloud file systems. Every member builds a pair of lambdas
 * with the same arguments, one calling the primary system's Directory and one the secondary's, and
 * hands them with the path to the inherited TryPrimaryFailToSecondary, which decides which of them
 * runs. The class keeps no state besides the two file systems. Value-returning members pass back
 * the helper's result unchanged. CloudFileSystemFailToSecondary creates an instance and exposes it
 * as its Directory property.
 */
using System.Collections.Generic;
using System.IO;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Credential
{
    internal class CloudDirectoryFailToSecondary : FailToSecondaryBase, ICloudDirectory
    {
        private readonly ICloudFileSystem _cloudFileSystemPrimary;
        private readonly ICloudFileSystem _cloudFileSystemSecondary;

        /// <summary>
        /// The base constructor gets only the secondary file system and the log manager; the
        /// primary is kept solely in this class's field.
        /// </summary>
        public CloudDirectoryFailToSecondary(ICloudFileSystem cloudFileSystemPrimary, ICloudFileSystem cloudFileSystemSecondary, ILogManager logManager)
            : base(cloudFileSystemSecondary, logManager)
        {
            _cloudFileSystemPrimary = cloudFileSystemPrimary;
            _cloudFileSystemSecondary = cloudFileSystemSecondary;
        }

        /// <summary>
        /// The helper receives sourcePath; destPath reaches only the two lambdas.
        /// </summary>
        public void Download(string sourcePath, string destPath)
        {
            TryPrimaryFailToSecondary(sourcePath,
                () => _cloudFileSystemPrimary.Directory.Download(sourcePath, destPath),
                () => _cloudFileSystemSecondary.Directory.Download(sourcePath, destPath)
            );
        }

        public void CreateDirectory(string path)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.CreateDirectory(path),
                () => _cloudFileSystemSecondary.Directory.CreateDirectory(path)
            );
        }

        public void Delete(string path)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.Delete(path),
                () => _cloudFileSystemSecondary.Directory.Delete(path)
            );
        }

        /// <summary>
        /// Both lambdas capture recursive, so a secondary attempt uses the same recursion setting
        /// as the primary one.
        /// </summary>
        public void Delete(string path, bool recursive)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.Delete(path, recursive),
                () => _cloudFileSystemSecondary.Directory.Delete(path, recursive)
            );
        }

        /// <summary>
        /// No merging happens in this class: the boolean is the one the helper returns.
        /// </summary>
        public bool Exists(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.Exists(path),
                () => _cloudFileSystemSecondary.Directory.Exists(path)
            );
        }

        /// <summary>
        /// Each GetDirectories overload forwards its extra parameters unchanged to both sides. The
        /// array returned comes straight from one underlying Directory, and this class does not
        /// combine the two systems' listings.
        /// </summary>
        public string[] GetDirectories(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetDirectories(path),
                () => _cloudFileSystemSecondary.Directory.GetDirectories(path)
            );
        }

        public string[] GetDirectories(string path, string searchPattern)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetDirectories(path, searchPattern),
                () => _cloudFileSystemSecondary.Directory.GetDirectories(path, searchPattern)
            );
        }

        public string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetDirectories(path, searchPattern, searchOption),
                () => _cloudFileSystemSecondary.Directory.GetDirectories(path, searchPattern, searchOption)
            );
        }

        /// <summary>
        /// As with GetDirectories, all three GetFiles overloads key the helper on path and forward
        /// searchPattern and searchOption untouched.
        /// </summary>
        public string[] GetFiles(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetFiles(path),
                () => _cloudFileSystemSecondary.Directory.GetFiles(path)
            );
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetFiles(path, searchPattern),
                () => _cloudFileSystemSecondary.Directory.GetFiles(path, searchPattern)
            );
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetFiles(path, searchPattern, searchOption),
                () => _cloudFileSystemSecondary.Directory.GetFiles(path, searchPattern, searchOption)
            );
        }

        public FileAttributes GetAttributes(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetAttributes(path),
                () => _cloudFileSystemSecondary.Directory.GetAttributes(path)
            );
        }

        /// <summary>
        /// Both lambdas capture the new attributes, so a secondary attempt applies the identical
        /// value.
        /// </summary>
        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.SetAttributes(path, fileAttributes),
                () => _cloudFileSystemSecondary.Directory.SetAttributes(path, fileAttributes)
            );
        }

        public FsDirectoryInfo GetInfo(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetInfo(path),
                () => _cloudFileSystemSecondary.Directory.GetInfo(path)
            );
        }

        public string GetRegion(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetRegion(path),
                () => _cloudFileSystemSecondary.Directory.GetRegion(path)
            );
        }

        /// <summary>
        /// Returns the list object produced by the underlying Directory; this wrapper neither
        /// copies nor combines it.
        /// </summary>
        public List<string> GetBuckets(string path)
        {
            return TryPrimaryFailToSecondary(path,
                () => _cloudFileSystemPrimary.Directory.GetBuckets(path),
                () => _cloudFileSystemSecondary.Directory.GetBuckets(path)
            );
        }
    }
}
