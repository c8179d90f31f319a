/*
 * Turns DIA link entries into Package records and manages the local files behind them. Translate
 * walks every package of every link and derives the remote and local paths for it. It fetches or
 * reads the package.xml and decides whether JIT applies. The other public methods take the
 * resulting list: they create the temp and child VHD folders, download icons, and remove mount
 * folders, mount files, write folders and icons. The delete methods walk empty folders upward no
 * further than FlexAppDiaTempVhdMount. Downloads go through a ".download" temp file so that a
 * finished local file is replaced whole or not at all. Most per-package failures are logged and
 * skipped so that one package does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.Module.Dia
{
    internal class PackageManager : IPackageManager
    {
        private readonly IAppPaths _appPaths;
        private readonly ICloudFileSystemReadOnly _fileSystemReadOnly;
        private readonly ICloudFileSystemLwCloud _fileSystemLwCloud;
        private readonly IHashManager _hashManager;
        private readonly ILogManager _logManager;
        private readonly ISecondaryPath _secondaryPath;

        public PackageManager(IAppPaths appPaths,
            ICloudFileSystemReadOnly fileSystemReadOnly,
            ICloudFileSystemLwCloud fileSystemLwCloud,
            IHashManager hashManager,
            ILogManager logManager,
            ISecondaryPath secondaryPath)
        {
            _appPaths = appPaths;
            _fileSystemReadOnly = fileSystemReadOnly;
            _fileSystemLwCloud = fileSystemLwCloud;
            _hashManager = hashManager;
            _logManager = logManager;
            _secondaryPath = secondaryPath;
        }

        /// <summary>
        /// Runs TranslateP under ReportManager.TimeAction with the label "LoadPackages" and returns
        /// its list unchanged.
        /// </summary>
        [Log(Level = MessageLevel.Info)]
        public virtual List<Package> Translate(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            return ReportManager.TimeAction("LoadPackages", "", () =>
            {
                return TranslateP(flexAppDias, iniFileNameAndPathHash);
            });
        }

        /// <summary>
        /// Times each icon download separately; an exception is logged as a warning and the loop
        /// moves on, so a missing icon does not block the remaining packages.
        /// </summary>
        [Log]
        public virtual void DownloadIcos(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages require ico download, done.");
                return;
            }
            foreach (var package in packages)
            {
                try
                {
                    ReportManager.TimeAction("DownloadIcos", package.IcoFileRemote, () =>
                    {
                        DownloadIco(package);
                    });
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("failed to download '" + package.IcoFileRemote + "', error '" + ex.GetType().Name + "' '" +
                                            ex.Message + "', continuing");
                }
            }
        }

        [Log]
        public virtual void CreateFolders(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            // The shared temp root is hidden and given permissions only when this call creates it;
            // an existing folder keeps its current attributes and ACL.
            var flexAppDiaTempVhdChildFolder = _appPaths.FlexAppDiaTemp;
            if (!Directory.Exists(flexAppDiaTempVhdChildFolder))
            {
                Directory.CreateDirectory(flexAppDiaTempVhdChildFolder);
                HideAndSetDirectoryPermissions(flexAppDiaTempVhdChildFolder);
            }

            foreach (var package in packages)
            {
                // The write folder is the child VHD folder for the package's parent hash, which
                // also holds the local package.xml, icon, mount file and token file.
                var writeDir = Path.GetDirectoryName(package.ChildVhdFile) ?? "";
                if (!Directory.Exists(writeDir))
                {
                    _logManager.WriteDebug("creating writeDir '" + writeDir + "'");
                    Directory.CreateDirectory(writeDir);
                }
            }
        }

        [Log]
        public virtual void DeleteFolders(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            foreach (var package in packages)
            {
                var mountDir = package.ChildMountDir;
                try
                {
                    _logManager.WriteDebug("deleting mountDir '" + mountDir + "'");
                    // Removes the mount folder only while it is empty, then its empty parents, and
                    // stops at FlexAppDiaTempVhdMount.
                    DeleteUpwardsUntil(mountDir, _appPaths.FlexAppDiaTempVhdMount);
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("failed to delete '" + mountDir + "', error '" + ex.GetType().Name + "' '" +
                                           ex.Message + "', continuing");
                }
                var mountDirFile = package.ChildMountDirFile;
                try
                {
                    if (File.Exists(mountDirFile))
                    {
                        File.Delete(mountDirFile);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("failed to delete '" + mountDirFile + "', type '" + ex.GetType().Name +
                                           "' '" + ex.Message + "', continuing");
                }
                var writeDir = Path.GetDirectoryName(package.ChildVhdFile);
                // In cache mode the whole child VHD folder is kept, so the child VHD and the
                // downloaded package.xml and icon survive for the next run.
                if (package.UseCacheMode)
                {
                    _logManager.WriteDebug("UseCacheMode == true, will not delete writeDir '" + writeDir + "'");
                    continue;
                }
                try
                {
                    if (Directory.Exists(writeDir))
                    {
                        _logManager.WriteDebug("deleting writeDir '" + writeDir + "'");
                        // Recursive delete removes the folder with everything in it, including the
                        // child VHD and token file.
                        Directory.Delete(writeDir, true);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("failed to delete '" + writeDir + "', error '" + ex.GetType().Name + "' '" +
                                           ex.Message + "', continuing");
                }
            }
        }

        [Log]
        public virtual void DeleteBulkMountFolders(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            foreach (var package in packages)
            {
                var bulkMountDir = package.BulkMountDir;
                try
                {
                    if (Directory.Exists(bulkMountDir))
                    {
                        _logManager.WriteDebug("attempting delete of bulkMountDir '" + bulkMountDir + "'");
                        DeleteUpwardsUntil(bulkMountDir, _appPaths.FlexAppDiaTempVhdMount);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("could not delete '" + bulkMountDir + "', type '" + ex.GetType().Name +
                                             "' '" + ex.Message + "', continuing");
                }
            }
        }

        [Log(Args = true)]
        protected virtual void DeleteUpwardsUntil(string path, string until)
        {
            if (path.Equals(until, StringComparison.OrdinalIgnoreCase))
            {
                _logManager.WriteDebug("path '" + path + "' equals until, done.");
                return;
            }
            if (Directory.Exists(path))
            {
                // A folder with any file or subfolder stops the walk, so folders still used by
                // other packages are left in place.
                if (Directory.GetFiles(path).Length > 0 || Directory.GetDirectories(path).Length > 0)
                {
                    _logManager.WriteDebug("path '" + path + "' is not empty, done.");
                    return;
                }
            }
            if (Directory.Exists(path))
            {
                _logManager.WriteDebug("deleteing '" + path + "'");
                Directory.Delete(path, true);
            }
            DeleteUpwardsUntil(Directory.GetParent(path).FullName, until);
        }

        [Log]
        public virtual void DeleteIcos(List<Package> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }
            foreach (var package in packages)
            {
                try
                {
                    // The existence check comes before the cache-mode check, so the "does not
                    // exist" message is logged for missing icons whatever the mode.
                    if (!_fileSystemReadOnly.File.Exists(package.IcoFileLocal))
                    {
                        _logManager.WriteDebug("ico file does not exist, will not delete");
                        continue;
                    }
                    if (package.UseCacheMode)
                    {
                        _logManager.WriteDebug("UseCacheMode == true, will not delete");
                        continue;
                    }
                    _fileSystemReadOnly.File.Delete(package.IcoFileLocal);
                }
                catch (Exception ex)
                {
                    _logManager.WriteError("failed to delete '" + package.IcoFileLocal + "', error '" + ex.GetType().Name + "' '" +
                                           ex.Message + "', continuing");
                }
            }
        }

        /// <summary>
        /// Uses the same skip-or-refresh rules as the package.xml download, keyed on the package's
        /// cache mode.
        /// </summary>
        private void DownloadIco(Package package)
        {
            Download(package.IcoFileRemote, package.IcoFileLocal, package.IsLwCloud, package.UseCacheMode);
        }

        /// <summary>
        /// LwCloud paths are returned unchanged; every other package type is resolved through
        /// _secondaryPath, which receives the descriptor as a label for the file.
        /// </summary>
        private string GetAccessibleFile(string initialFile, PackageType packageType, string descriptor)
        {
            if (packageType == PackageType.LwCloud)
            {
                return initialFile;
            }

            return _secondaryPath.GetAccessibleFile(initialFile, descriptor);
        }

        private List<Package> TranslateP(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash)
        {
            var packages = new List<Package>();
            var packageCount = 0;
            var diaFolderCount = 0;
            var identity = WindowsIdentity.GetCurrent();
            // The current user's SID string names the per-user token file in each child folder.
            var user = new NTAccount(identity.Name).Translate(typeof(SecurityIdentifier)).ToString();
            foreach (var link in flexAppDias)
            {
                foreach (var linkToPackage in link.FlexAppPackages)
                {
                    var packageType = linkToPackage.FlexAppPackage.PackageType;
                    var parentVhdFileRemote = _fileSystemReadOnly.Path.Combine(linkToPackage.FlexAppPackage.VhdPath,
                        linkToPackage.FlexAppPackage.VhdName);
                    parentVhdFileRemote = GetAccessibleFile(parentVhdFileRemote, packageType, "ParentVhdFile");
                    // The hash is taken after GetAccessibleFile, so it reflects the path that will
                    // actually be read.
                    var parentVhdFileHash = _hashManager.HashString(parentVhdFileRemote);
                    var childVhdFolder = _fileSystemReadOnly.Path.Combine(_appPaths.FlexAppDiaTempChildVhdFolder,
                        parentVhdFileHash);

                    var parentVhdFileLocal = _fileSystemReadOnly.Path.Combine(childVhdFolder, linkToPackage.FlexAppPackage.VhdName);

                    var baseName = Path.GetFileNameWithoutExtension(linkToPackage.FlexAppPackage.VhdName);
                    // The child extension follows the remote file: a name ending in ".vhdx" in any
                    // case gives ".vhdx", and anything else gives ".vhd". For VhdName "App.vhdx"
                    // this yields child-App.vhdx, child-App.mount, App.package.xml and
                    // App.package.ico.
                    var extension = parentVhdFileRemote.EndsWith(".vhdx", StringComparison.OrdinalIgnoreCase) ? ".vhdx" : ".vhd";
                    var childVhdFile = _fileSystemReadOnly.Path.Combine(childVhdFolder, "child-" + baseName + extension);
                    var childMountDirFile = _fileSystemReadOnly.Path.Combine(childVhdFolder, "child-" + baseName + ".mount");
                    var userTokenFile = _fileSystemReadOnly.Path.Combine(childVhdFolder, user + ".token");

                    var xmlFileRemote = _fileSystemReadOnly.Path.Combine(linkToPackage.FlexAppPackage.VhdPath, baseName + ".package.xml");
                    xmlFileRemote = GetAccessibleFile(xmlFileRemote, packageType, "PackageXmlFile");
                    var xmlFileLocal = _fileSystemReadOnly.Path.Combine(childVhdFolder, baseName + ".package.xml");

                    var icoFileRemote= _fileSystemReadOnly.Path.Combine(linkToPackage.FlexAppPackage.VhdPath, baseName + ".package.ico");
                    icoFileRemote = GetAccessibleFile(icoFileRemote, packageType, "PackageIcoFile");
                    var icoFileLocal = _fileSystemReadOnly.Path.Combine(childVhdFolder, baseName + ".package.ico");

                    var useCacheMode = linkToPackage.FlexAppPackage.UseCacheMode;
                    var predictiveBlockCaching = linkToPackage.FlexAppPackage.PredictiveBlockCaching;
                    var useJitRaw = linkToPackage.UseJit;

                    var childMountDir = _fileSystemReadOnly.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, parentVhdFileHash);
                    // A mount file left by an earlier run replaces the default mount folder with
                    // the path stored in it.
                    if (File.Exists(childMountDirFile))
                    {
                        childMountDir = File.ReadAllText(childMountDirFile);
                    }
                    var bulkMountDir = _fileSystemReadOnly.Path.Combine(
                        _fileSystemReadOnly.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, iniFileNameAndPathHash),
                        diaFolderCount.ToString());

                    // LwCloud counts as cloud too, so it triggers the package.xml download.
                    var isCloud = packageType == PackageType.Cloud || packageType == PackageType.LwCloud;
                    var isLwCloud = packageType == PackageType.LwCloud;
                    var packageXml = GetPackageXml(xmlFileRemote, xmlFileLocal, isCloud, isLwCloud, useCacheMode, useJitRaw);
                    var useJitCalculated = CalculateJit(useJitRaw, packageXml, childMountDir, out var useJitCalculatedMessage);
                    var pck = new Package(bulkMountDir, childMountDir, childMountDirFile, childVhdFile, icoFileLocal,
                        icoFileRemote, isCloud, isLwCloud, packageXml, parentVhdFileHash, parentVhdFileLocal, parentVhdFileRemote,
                        useCacheMode, predictiveBlockCaching, useJitCalculated, useJitCalculatedMessage, useJitRaw, userTokenFile, 
                        xmlFileLocal, xmlFileRemote);
                    packages.Add(pck);
                    packageCount++;
                    // packageCount is not reset between links. A link with 12 packages puts
                    // packages 1 to 10 in group 0 and packages 11 and 12 in group 1, and the end
                    // of the link moves to group 2. A following link of 3 packages then shares
                    // group 2 until the running count reaches 10.
                    if (packageCount >= 10)
                    {
                        diaFolderCount++;
                        packageCount = 0;
                    }
                }
                // Each link ends its group, so the next link starts a new bulk folder even if the
                // previous group holds fewer than ten packages.
                diaFolderCount++;
            }
            return packages;
        }

        [Log]
        protected virtual PackageXml GetPackageXml(string xmlFileRemote, string xmlFileLocal, bool isCloud,
            bool isLwCloud, bool useCacheMode, bool useJitRaw)
        {
            var hasRemoteFile = isCloud || useCacheMode || useJitRaw;
            if (hasRemoteFile)
            {
                try 
                {
                    Download(xmlFileRemote, xmlFileLocal, isLwCloud, useCacheMode);
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning("GetPackageXml Download error " + ex.GetType().Name + " " + ex.Message);
                }
            }
            try
            {
                return PackageXmlSerializer.Deserialize(hasRemoteFile ? xmlFileLocal : xmlFileRemote);
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("GetPackageXml Deserialize error " + ex.GetType().Name + " " + ex.Message);
                return null;
            }
        }

        [Log(Args = true)]
        protected virtual void Download(string fileRemote, string fileLocal, bool isLwCloud,
            bool useCacheMode)
        {
            if (_fileSystemReadOnly.File.Exists(fileLocal))
            {
                if (useCacheMode)
                {
                    _logManager.WriteDebug("file '" + _fileSystemReadOnly.Path.GetFileName(fileRemote) +
                                           "' already exists locally, will try to download anyway because userCacheMode == true");
                }
                else
                {
                    _logManager.WriteDebug("will not download file '" +
                                           _fileSystemReadOnly.Path.GetFileName(fileRemote) +
                                           "' as it already exists locally");
                    return;
                }
            }

            if (isLwCloud)
            {
                Download(fileRemote, fileLocal);
                return;
            }
            Download(fileRemote, fileLocal);
        }
        [Log(Args = true)]
        protected virtual void Download(string fileRemote, string fileLocal)
        {
            var tmp = fileLocal + ".download";
            try
            {
                TryDelete(tmp);
                try
                {
                    _fileSystemReadOnly.File.Download(fileRemote, tmp, true);
                }
                catch (Exception ex)
                {
                    // A failed fetch falls back to a local file that already exists; without one
                    // the exception goes to the caller.
                    if (File.Exists(fileLocal))
                    {
                        _logManager.WriteWarning("Download error, but local file exists, and so will be used. " + ex.GetType().Name + " " + ex.Message);
                        return;
                    }
                    throw;
                }
                if (File.Exists(fileLocal))
                {
                    // File.Replace swaps the new file in over an existing one with no backup kept;
                    // File.Move is used when there is nothing to replace.
                    File.Replace(tmp, fileLocal, null);
                }
                else
                {
                    File.Move(tmp, fileLocal); //if it gets interrupted it won't exist, meaning we'll try to download again later
                }
            }
            finally
            {
                TryDelete(tmp);
            }
        }

        /// <summary>
        /// Returns true when the file is absent or deleted; any exception is logged as a warning
        /// and returns false instead of throwing.
        /// </summary>
        protected virtual bool TryDelete(string file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return true;
                }
                File.Delete(file);
                return true;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("error trying to delete '" + file + "'.  " + ex.GetType().Name + " " + ex.Message);
                return false;
            }
        }

        [Log]
        protected virtual bool CalculateJit(bool useJitRaw, PackageXml packageXml, string childMountDir, out string debugMessage)
        {
            try
            {
                if (!useJitRaw)
                {
                    debugMessage = "UseJit == false, will not use jit";
                    return false; 
                }

                if (packageXml == null)
                {
                    debugMessage = "package.xml is null, will not use jit";
                    return false;
                }
                if (packageXml.Links == null || packageXml.Links.Count < 1)
                {
                    debugMessage = "package.xml contains no link data, will not use jit";
                    return false;
                }
                debugMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                debugMessage = "CalculateJit error " + ex.GetType().Name + " " + ex.Message + ", will not use jit";
                _logManager.WriteWarning(debugMessage);
                return false;
            }
        }

        [Log(Args = true)]
        protected virtual void HideAndSetDirectoryPermissions(string directory)
        {
            if (!Directory.Exists(directory))
            {
                _logManager.WriteDebug("dir does not exist, will not process");
                return;
            }
            var dirInfo = new DirectoryInfo(directory);
            if ((dirInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                _logManager.WriteDebug("hiding directory");
                dirInfo.Attributes |= FileAttributes.Hidden;
            }
            _logManager.WriteDebug("setting directory permissions");
            var directorySecurity = dirInfo.GetAccessControl();
            var usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            directorySecurity.AddAccessRule(new FileSystemAccessRule(usersSid, FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow));
            dirInfo.SetAccessControl(directorySecurity);
        }
    }
}
