/*
 * Turns FlexApp DIA entries into PuncPackage records that carry derived local and remote paths,
 * flags and the parsed package.xml, and manages the local files and folders those records point
 * at. Translate walks every package of every DIA under a "LoadPackages" timing. For each package
 * it derives a folder named by a hash of the resolved parent disk path, sends remote files through
 * the secondary path unless the package is CloudManageIt, fetches and parses package.xml, computes
 * a shadow-copy key for cloud parent disks and decides JIT, then drops packages that repeat a
 * parent disk path. The other public methods take that list to download icons, create write
 * folders, and remove mount folders, tokens, write folders and icons. In the loops, a failure on
 * one package is logged and the loop moves on to the next package.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using PackageType = BrisaTec.ProfileUnity.Client.Common.Model.PackageType;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    /// <summary>
    /// Keeps only readonly injected collaborators and no mutable state, so calls share nothing but
    /// the file system; its public and protected members are virtual so subclasses can replace
    /// single steps.
    /// </summary>
    public class PackageManager : IPackageManager
    {
        /// <summary>
        /// Only stores the dependencies; nothing is checked for null here, so a missing
        /// collaborator fails only when a method first uses it.
        /// </summary>
        public PackageManager(IAppPaths appPaths, ICloudFileSystemReadOnly fileSystemReadOnly, ICloudFileSystemLwCloud fileSystemLwCloud, IHashManager hashManager, ILogManager logManager, ISecondaryPath secondaryPath, IJunctionPoint junctionPoint, IFlexAppDirManager flexAppDirManager)
        {
            _appPaths = appPaths;
            _fileSystemReadOnly = fileSystemReadOnly;
            _fileSystemLwCloud = fileSystemLwCloud;
            _hashManager = hashManager;
            _logManager = logManager;
            _secondaryPath = secondaryPath;
            _junctionPoint = junctionPoint;
            _flexAppDirManager = flexAppDirManager;
        }

        private readonly IAppPaths _appPaths;
        /// <summary>
        /// Cloud-aware file system used for path building, existence checks, icon deletion and
        /// every download except LwCloud ones.
        /// </summary>
        private readonly ICloudFileSystemReadOnly _fileSystemReadOnly;
        /// <summary>
        /// Used only by the download overload, and only when the package is an LwCloud package.
        /// </summary>
        private readonly ICloudFileSystemLwCloud _fileSystemLwCloud;
        private readonly IHashManager _hashManager;
        private readonly ILogManager _logManager;
        /// <summary>
        /// Maps a remote file to a reachable location; GetAccessibleFile consults it for every
        /// package type except CloudManageIt.
        /// </summary>
        private readonly ISecondaryPath _secondaryPath;
        /// <summary>
        /// Lets DeleteUpwardsUntil remove a junction as a junction instead of passing it to a
        /// recursive directory delete.
        /// </summary>
        private readonly IJunctionPoint _junctionPoint;
        private readonly IFlexAppDirManager _flexAppDirManager;

        [Log(Level = MessageLevel.Info)]
        public virtual List<PuncPackage> Translate(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool isLogoff, bool enableCloaking, bool enableCacheThrottle, int flexAppVhdMountTimeoutMs, int flexAppBulkMountMaxGroupSize, int maxTries, int sleepBetweenTriesMs)
        {
            // Runs TranslateP under the "LoadPackages" timing label and returns its list
            // unchanged.
            return ReportManager.TimeAction("LoadPackages", "", () => TranslateP(flexAppDias, iniFileNameAndPathHash, isLogoff, enableCloaking, enableCacheThrottle, flexAppVhdMountTimeoutMs, flexAppBulkMountMaxGroupSize, maxTries, sleepBetweenTriesMs));
        }

        [Log]
        public virtual void DownloadIcos(List<PuncPackage> packages, int maxTries, int sleepBetweenTriesMs)
        {
            // An empty list returns at once; a null list makes Any throw instead.
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages require ico download, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // Each icon is timed separately under its remote path, and once Download's
                    // retries are used up the exception lands in the catch below, so a missing
                    // icon never stops the remaining packages.
                    ReportManager.TimeAction("DownloadIcos", package.IcoFileRemote, () => { DownloadIco(package, maxTries, sleepBetweenTriesMs); });
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"failed to download '{package.IcoFileRemote}', error '{ex.GetType().Name}' '{ex.Message}', continuing");
                }
            }
        }

        [Log]
        public virtual void CreateFolders(List<PuncPackage> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            var flexAppDiaTemp = _appPaths.FlexAppDiaTemp;
            // SetPermissions runs only when this call creates the temp root, so an existing root
            // keeps whatever permissions it already has.
            if (!Directory.Exists(flexAppDiaTemp))
            {
                Directory.CreateDirectory(flexAppDiaTemp);
                _flexAppDirManager.SetPermissions();
            }

            foreach (var package in packages)
            {
                // The write folder is the per-parent-hash folder that TranslateP built around
                // ChildVhdFile; CreateDirectory also creates any missing parents.
                var writedir = Path.GetDirectoryName(package.ChildVhdFile) ?? "";
                if (!Directory.Exists(writedir))
                {
                    _logManager.WriteDebug($"creating writeDir '{writedir}'");
                    Directory.CreateDirectory(writedir);
                }
            }
        }

        [Log]
        public virtual void DeleteFolders(List<PuncPackage> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            // The mount folder, the mount file and the write folder each have their own try block,
            // so a failure on one still lets the others be removed.
            foreach (var package in packages)
            {
                var mountDir = package.ChildMountDir;
                try
                {
                    _logManager.WriteDebug($"deleting mountDir '{mountDir}'");
                    // Removes the mount folder and then every parent that this leaves empty,
                    // stopping at the VHD mount root.
                    DeleteUpwardsUntil(mountDir, _appPaths.FlexAppDiaTempVhdMount);
                }
                catch (Exception ex)
                {
                    _logManager.WriteError($"failed to delete '{mountDir}', error '{ex.GetType().Name}' '{ex.Message}', continuing");
                }

                // This is the ".mount" file whose text TranslateP reads as a replacement mount
                // folder, so deleting it sends the next translation back to the default hash
                // folder.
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
                    _logManager.WriteError($"failed to delete '{mountDirFile}', type '{ex.GetType().Name}' '{ex.Message}', continuing");
                }

                var writedir = Path.GetDirectoryName(package.ChildVhdFile);
                // Cache mode keeps the whole write folder, which holds the child disk, package.xml
                // and icon, so they can be reused later.
                if (package.UseCacheMode)
                {
                    _logManager.WriteDebug($"UseCacheMode == true, will not delete writeDir '{writedir}'");
                    continue;
                }

                try
                {
                    if (Directory.Exists(writedir))
                    {
                        _logManager.WriteDebug($"deleting writeDir '{writedir}'");
                        Directory.Delete(writedir, true);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteError($"failed to delete '{writedir}', error '{ex.GetType().Name}' '{ex.Message}', continuing");
                }
            }
        }

        [Log]
        public virtual void DeleteBulkMountFolders(List<PuncPackage> packages)
        {
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                // BulkMountDir is VhdMount\<ini hash>\<group index>. Climbing up to VhdMount also
                // removes the ini-hash folder once its last group folder is gone. Unlike
                // DeleteFolders, the climb runs only if the folder still exists.
                var dir = package.BulkMountDir;
                try
                {
                    if (Directory.Exists(dir))
                    {
                        _logManager.WriteDebug($"attempting delete of bulkMountDir '{dir}'");
                        DeleteUpwardsUntil(dir, _appPaths.FlexAppDiaTempVhdMount);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"could not delete '{dir}', type '{ex.GetType().Name}' '{ex.Message}', continuing");
                }
            }
        }

        [Log(Args = true)]
        public virtual bool CloudFileExists(string path)
        {
            // Goes through the cloud-aware file system, so cloud paths as well as local ones can
            // be checked.
            return _fileSystemReadOnly.File.Exists(path);
        }

        [Log(Args = true)]
        protected virtual void DeleteUpwardsUntil(string path, string until)
        {
            // The climb stops only when a path's text equals until, ignoring case. For example,
            // starting at VhdMount\abc\0 with until VhdMount, it removes 0 if empty, then abc if
            // empty, then stops.
            if (path.Equals(until, StringComparison.InvariantCultureIgnoreCase))
            {
                _logManager.WriteDebug($"path '{path}' equals until, done.");
                return;
            }

            var directoryExists = Directory.Exists(path);
            _logManager.WriteDebug("path    : " + path);

            var pathFileCount = 0;
            var pathDirCount = 0;

            if (directoryExists)
            {
                // If listing fails, for example on an unreadable junction, the count stays 0, so
                // the folder is treated as empty and removal continues.
                try
                {
                    pathFileCount = Directory.GetFiles(path).Length;
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug($"unable to get pathFileCount (is it a ?broken? junction point?), {ex.GetType().Name} {ex.Message}");
                }

                try
                {
                    pathDirCount = Directory.GetDirectories(path).Length;
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug($"unable to get pathDirCount (is it a ?broken? junction point?), {ex.GetType().Name} {ex.Message}");
                }
            }

            _logManager.WriteDebug($"pathFileCount : {pathFileCount}");
            _logManager.WriteDebug($"pathDirCount  : {pathDirCount}");

            if (directoryExists)
            {
                // A folder that still holds any file or subfolder ends the climb, so nothing above
                // it is touched.
                if (pathFileCount != 0 || pathDirCount != 0)
                {
                    _logManager.WriteDebug($"path '{path}' is not empty, done.");
                    return;
                }
            }

            // The junction check comes before Directory.Exists, so a junction path never reaches
            // the recursive Directory.Delete.
            if (_junctionPoint.Exists(path))
            {
                _logManager.WriteDebug($"path '{path}' is a junction point, deleting");
                _junctionPoint.Delete(path);
            }
            else if (Directory.Exists(path))
            {
                _logManager.WriteDebug($"deleteing path '{path}'");
                Directory.Delete(path, true);
            }
            else
            {
                _logManager.WriteDebug($"path '{path}' does not exist");
            }

            // The climb goes on to the parent even when nothing was deleted at this level, so a
            // folder that is already gone does not block cleanup of empty ancestors.
            DeleteUpwardsUntil(Directory.GetParent(path).FullName, until);
        }

        [Log]
        public virtual void DeleteIcos(List<PuncPackage> packages)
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
                    // Existence is checked through the cloud-aware file system, and a missing icon
                    // is skipped quietly rather than logged as an error.
                    if (!_fileSystemReadOnly.File.Exists(package.IcoFileLocal))
                    {
                        _logManager.WriteDebug($"ico file does not exist, will not delete");
                        continue;
                    }

                    // In cache mode the local icon is kept for reuse, the same as the write folder
                    // in DeleteFolders.
                    if (package.UseCacheMode)
                    {
                        _logManager.WriteDebug($"UseCacheMode == true, will not delete");
                        continue;
                    }

                    _fileSystemReadOnly.File.Delete(package.IcoFileLocal);
                }
                catch (Exception ex)
                {
                    _logManager.WriteError($"failed to delete '{package.IcoFileLocal}', error '{ex.GetType().Name}' '{ex.Message}', continuing");
                }
            }
        }

        private void DownloadIco(PuncPackage package, int maxTries, int sleepBetweenTriesMs)
        {
            // Passes the package's cache flag, so in cache mode an existing local icon is
            // downloaded again rather than kept.
            this.Download(package.IcoFileRemote, package.IcoFileLocal, package.IsLwCloud, package.UseCacheMode, maxTries, sleepBetweenTriesMs);
        }

        private string GetAccessibleFile(string initialFile, PackageType packageType, string descriptor)
        {
            _logManager.WriteDebug("PackageManager.GetAccessibleFile");
            // CloudManageIt paths are returned unchanged; every other type is resolved by the
            // secondary path, with the descriptor labelling which file is asked for.
            if (packageType == PackageType.CloudManageIt)
            {
                return initialFile;
            }

            return _secondaryPath.GetAccessibleFile(initialFile, descriptor);
        }

        [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
        private List<PuncPackage> TranslateP(IList<FlexAppDia> flexAppDias, string iniFileNameAndPathHash, bool isLogoff, bool enableCloaking, bool enableCacheThrottle, int flexAppVhdMountTimeoutMs, int flexAppBulkMountMaxGroupSize, int maxTries, int sleepBetweenTriesMs)
        {
            var packages = new List<PuncPackage>();
            // processedSoFar is the bulk-mount group index, not a running total. With a group size
            // of 3, packages 1 to 3 get folder "0" and packages 4 to 6 get folder "1". A size of 0
            // or less puts each package in its own group.
            var processedSoFar = 0;
            var processedInGroupSoFar = 0;
            // The current Windows account is turned into its SID string, which becomes the prefix
            // of the per-user token file name.
            var user = new NTAccount(WindowsIdentity.GetCurrent().Name).Translate(typeof(SecurityIdentifier)).ToString();

            foreach (var flexAppDia in flexAppDias)
            {
                foreach (var flexAppPackage in flexAppDia.FlexAppPackages)
                {
                    var packageType = flexAppPackage.FlexAppPackage.PackageType;

                    var parentDiskFileRemote = _fileSystemReadOnly.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, flexAppPackage.FlexAppPackage.VhdName);
                    // The parent path is resolved before hashing, so the hash and every later path
                    // are based on the reachable location.
                    parentDiskFileRemote = GetAccessibleFile(parentDiskFileRemote, packageType, "ParentVhdFile");

                    // The same resolved parent disk always hashes to the same child folder, even
                    // when it appears in several DIAs; the duplicates are dropped at the end.
                    var parentDiskFileRemoteHash = _hashManager.HashString(parentDiskFileRemote);
                    var childVhdFolder = _fileSystemReadOnly.Path.Combine(_appPaths.FlexAppDiaTempChildVhdFolder, parentDiskFileRemoteHash);
                    var childVhdFile = _fileSystemReadOnly.Path.Combine(childVhdFolder, flexAppPackage.FlexAppPackage.VhdName);

                    //fa1 is a wrapped vhdx - for our purposes, we consider the child vhd to be a vhdx file
                    if (childVhdFile.EndsWith(".fa1", StringComparison.OrdinalIgnoreCase))
                    {
                        // The ".fa1" ending is cut off by its 4 characters, so "App.fa1" becomes
                        // "App.vhdx".
                        childVhdFile = childVhdFile.Substring(0, childVhdFile.Length - 4) + ".vhdx";
                    }

                    // This name stem, taken from the unresolved VhdName, is shared by the child
                    // disk, the mount file, package.xml and the icon. For example, "Office.vhdx"
                    // gives "child-Office.vhdx", "child-Office.mount" and "Office.package.xml".
                    var childVhdNoExtFile = Path.GetFileNameWithoutExtension(flexAppPackage.FlexAppPackage.VhdName);

                    // The child disk is ".vhdx" when the resolved parent ends in ".fa1" or
                    // ".vhdx", and ".vhd" in every other case.
                    var extension = ".vhd";
                    if (parentDiskFileRemote.EndsWith(".fa1", StringComparison.InvariantCultureIgnoreCase) || parentDiskFileRemote.EndsWith(".vhdx", StringComparison.InvariantCultureIgnoreCase))
                    {
                        extension = ".vhdx";
                    }

                    var childDiskFileRemote = _fileSystemReadOnly.Path.Combine(childVhdFolder, "child-" + childVhdNoExtFile + extension);
                    var childDiskMountFileRemote = _fileSystemReadOnly.Path.Combine(childVhdFolder, "child-" + childVhdNoExtFile + ".mount");

                    // Isolated packages use "<sid>iso.token" and the others "<sid>.token", both in
                    // the same child folder.
                    var childMountTokenFile = flexAppPackage.FlexAppPackage.Isolation ? _fileSystemReadOnly.Path.Combine(childVhdFolder, user + "iso.token") : _fileSystemReadOnly.Path.Combine(childVhdFolder, user + ".token");

                    // package.xml and the icon are looked for next to the parent VHD remotely;
                    // their local copies sit in the per-parent child folder.
                    var packageXmlFileRemote = _fileSystemReadOnly.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, childVhdNoExtFile + ".package.xml");
                    packageXmlFileRemote = GetAccessibleFile(packageXmlFileRemote, packageType, "PackageXmlFile");

                    var packageXmlFileLocal = _fileSystemReadOnly.Path.Combine(childVhdFolder, childVhdNoExtFile + ".package.xml");

                    var packageIcoFileRemote = _fileSystemReadOnly.Path.Combine(flexAppPackage.FlexAppPackage.VhdPath, childVhdNoExtFile + ".package.ico");
                    packageIcoFileRemote = GetAccessibleFile(packageIcoFileRemote, packageType, "PackageIcoFile");

                    var packageIcoFileLocal = _fileSystemReadOnly.Path.Combine(childVhdFolder, childVhdNoExtFile + ".package.ico");

                    var useCacheMode = flexAppPackage.FlexAppPackage.UseCacheMode;
                    var predictiveBlockCaching = flexAppPackage.FlexAppPackage.PredictiveBlockCaching;
                    var useCacheAll = flexAppPackage.FlexAppPackage.UseCacheAllMode;
                    var useJitRaw = flexAppPackage.UseJit;
                    var isolation = flexAppPackage.FlexAppPackage.Isolation;
                    // childMountDirBusted starts out equal to the isolation flag.
                    var childMountDirBusted = isolation;

                    var childMountDir = _fileSystemReadOnly.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, parentDiskFileRemoteHash);
                    // If the ".mount" file exists, its whole text replaces the default mount
                    // folder as-is, with no trimming.
                    if (File.Exists(childDiskMountFileRemote))
                    {
                        childMountDir = File.ReadAllText(childDiskMountFileRemote);
                    }

                    // The bulk folder uses the group index as it stands before this package is
                    // counted.
                    var bulkMountDir = _fileSystemReadOnly.Path.Combine(_fileSystemReadOnly.Path.Combine(_appPaths.FlexAppDiaTempVhdMount, iniFileNameAndPathHash), processedSoFar.ToString());

                    // ManageIt and CloudManageIt count as cloud; LwCloudManageIt is tracked only
                    // by its own flag.
                    var isCloud = packageType == PackageType.ManageIt || packageType == PackageType.CloudManageIt;
                    var isCMI = packageType == PackageType.CloudManageIt;
                    var isLwCloud = packageType == PackageType.LwCloudManageIt;

                    var packageXml = GetPackageXml(packageXmlFileRemote, packageXmlFileLocal, isCloud, isCMI, useCacheMode, useJitRaw, isLogoff, isolation, maxTries, sleepBetweenTriesMs);

                    // Only a V2 package.xml supplies an alternate data file name; it is null for
                    // other versions and when no package.xml was loaded.
                    var altVhdName = (packageXml as PackageXmlV2)?.AltDataFileName;
                    string shadowCopyHashKey = null;

                    // The key is computed only for cloud parent paths. The alternate data file
                    // name takes the place of the VHD name if present, and backslashes become
                    // forward slashes before parsing, so one object gives the same bucket plus key
                    // whichever separators the path used.
                    if (_fileSystemReadOnly.Path.IsCloud(parentDiskFileRemote))
                    {
                        var parentDiskFileRemoteToHash = parentDiskFileRemote;
                        if (!string.IsNullOrEmpty(altVhdName))
                        {
                            var folderPart = _fileSystemReadOnly.Path.GetDirectoryName(parentDiskFileRemote);
                            parentDiskFileRemoteToHash = _fileSystemReadOnly.Path.Combine(folderPart, altVhdName);
                        }
                        parentDiskFileRemoteToHash = parentDiskFileRemoteToHash.Replace("\\", "/");
                        _fileSystemReadOnly.Path.Parse(parentDiskFileRemoteToHash, out _, out var bucket, out var key);
                        _logManager.WriteDebug("bucket : " + bucket);
                        _logManager.WriteDebug("key    : " + key);
                        shadowCopyHashKey = CalculateDiskShadowHashKey(bucket + key);
                    }

                    // Reads package.xml's link data, so it must run after GetPackageXml.
                    var useJit = CalculateJit(useJitRaw, isolation, packageXml, childMountDir, out var debugMessage);

                    var package = new PuncPackage(bulkMountDir, childMountDir, childDiskMountFileRemote, childDiskFileRemote, packageIcoFileLocal, packageIcoFileRemote, isCloud, isCMI, isLwCloud, packageXml, parentDiskFileRemoteHash, childVhdFile, parentDiskFileRemote, useCacheMode, predictiveBlockCaching, useJit, debugMessage, useJitRaw, childMountTokenFile, packageXmlFileLocal, packageXmlFileRemote, useCacheAll, isolation, childMountDirBusted, altVhdName, enableCloaking, enableCacheThrottle, flexAppVhdMountTimeoutMs, shadowCopyHashKey);
                    packages.Add(package);

                    // Groups fill up before deduplication, so a dropped duplicate still counted
                    // toward its group's size.
                    processedInGroupSoFar++;
                    if (processedInGroupSoFar >= flexAppBulkMountMaxGroupSize)
                    {
                        _logManager.WriteDebug($"resetting processedSoFar");
                        processedSoFar++;
                        processedInGroupSoFar = 0;
                    }
                }
            }

            // Keeps the first package for each parent disk path, compared as exact strings, and
            // preserves the original order.
            packages = packages.GroupBy(x => x.ParentDiskFileRemote).Select(g => g.First()).ToList();

            return packages;
        }

        private static string CalculateDiskShadowHashKey(string remotePath)
        {
            // SHA-256 of the UTF-8 bytes always gives 32 bytes, which become 64 uppercase hex
            // characters.
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(remotePath));
                return ToHex(hash, true);
            }
        }

        static string ToHex(byte[] bytes, bool upperCase)
        {
            var result = new StringBuilder(bytes.Length * 2);

            // Each byte becomes two hex digits; for example, byte 10 gives "0A", or "0a" in lower
            // case.
            for (var i = 0; i < bytes.Length; i++)
                result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));

            return result.ToString();
        }


        [Log(Args = true)]
        protected virtual PackageXml GetPackageXml(string xmlFileRemote, string xmlFileLocal, bool isCloud, bool isLwCloud, bool useCacheMode, bool useJitRaw, bool isLogoff, bool isolation, int maxTries, int sleepBetweenTriesMs)
        {
            PackageXml packageXml;
            // A local copy is wanted for cloud, cache-mode, JIT or isolated packages; the others
            // are read straight from the remote path.
            var copyLocal = isCloud || useCacheMode || useJitRaw || isolation;
            _logManager.WriteDebug($"copyLocal     : {copyLocal}");

            if (isLogoff)
            {
                _logManager.WriteDebug("isLogoff == true, will not download");
                // At logoff nothing is downloaded, but the code below still forces a read of
                // whatever local copy already exists.
                copyLocal = false;
            }

            if (copyLocal)
            {
                try
                {
                    Download(xmlFileRemote, xmlFileLocal, isLwCloud, useCacheMode, maxTries, sleepBetweenTriesMs);
                }
                catch (Exception ex)
                {
                    // A failed download is only logged; reading the local copy below then decides
                    // whether a package.xml is available.
                    _logManager.WriteWarning("GetPackageXml Download error " + ex.GetType().Name + " " + ex.Message);
                }
            }

            var readLocal = copyLocal;
            if (isLogoff)
            {
                readLocal = true;
                if (!File.Exists(xmlFileLocal))
                {
                    _logManager.WriteDebug("isLogoff == true, and local copy does not exist, no packagexml to use, Package data will not be 100% correct");
                    // Returning null here makes CalculateJit turn JIT off, and leaves the package
                    // without an alternate data file name.
                    return null;
                }
            }

            _logManager.WriteDebug($"readLocal     : {readLocal}");
            _logManager.WriteDebug("xmlFileLocal  : " + xmlFileLocal);
            _logManager.WriteDebug("xmlFileRemote : " + xmlFileRemote);

            try
            {
                packageXml = null;
                if (readLocal)
                {
                    // Inside this branch readLocal is true, so the local copy is read once with no
                    // retry.
                    packageXml = PackageXmlSerializer.Deserialize(readLocal ? xmlFileLocal : xmlFileRemote);
                }
                else
                {
                    // Reading the remote file is retried up to maxTries times. If every try fails,
                    // the exception reaches the catch below, which returns null.
                    Retry.Action(_logManager, maxTries, sleepBetweenTriesMs, throwError: true, action: () =>
                    {
                        packageXml = PackageXmlSerializer.Deserialize(readLocal ? xmlFileLocal : xmlFileRemote);
                    });
                }

                return packageXml;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning("GetPackageXml Deserialize error " + ex.GetType().Name + " " + ex.Message);
                return null;
            }
        }

        [Log(Args = true)]
        protected virtual void Download(string fileRemote, string fileLocal, bool isLwCloud, bool useCacheMode, int maxTries, int sleepBetweenTriesMs)
        {
            // An existing local file stops the download unless cache mode is on, in which case the
            // file is fetched again to refresh it.
            if (_fileSystemReadOnly.File.Exists(fileLocal))
            {
                if (useCacheMode)
                {
                    _logManager.WriteDebug($"file '{_fileSystemReadOnly.Path.GetFileName(fileRemote)}' already exists locally, will try to download anyway because userCacheMode == true");
                }
                else
                {
                    _logManager.WriteDebug($"will not download file '{_fileSystemReadOnly.Path.GetFileName(fileRemote)}' as it already exists locally");
                    return;
                }
            }

            if (isLwCloud)
            {
                Download(fileRemote, fileLocal, isLwCloud, maxTries, sleepBetweenTriesMs);
            }
            else
            {
                Download(fileRemote, fileLocal, isLwCloud, maxTries, sleepBetweenTriesMs);
            }
        }

        [Log(Args = true)]
        protected virtual void Download(string fileRemote, string fileLocal, bool isLwCloud, int maxTries, int sleepBetweenTriesMs)
        {
            // Each try starts by clearing any leftover ".download" file. For example,
            // "X\Office.package.xml" downloads to "X\Office.package.xml.download" and is moved
            // into place only after a complete download.
            Retry.Action(_logManager, maxTries, sleepBetweenTriesMs, throwError: true, action: () =>
            {
                // ReSharper disable once StringLiteralTypo
                var downloading = fileLocal + ".download";
                try
                {
                    TryDelete(downloading);

                    try
                    {
                        if (isLwCloud)
                        {
                            _fileSystemLwCloud.File.Download(fileRemote, downloading, true);
                        }
                        else
                        {
                            _fileSystemReadOnly.File.Download(fileRemote, downloading, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If a local copy already exists, a failed download returns from this try
                        // as a success and keeps the old file; otherwise the rethrow makes Retry
                        // try again.
                        if (File.Exists(fileLocal))
                        {
                            _logManager.WriteWarning("Download error, but local file exists, and so will be used. " + ex.GetType().Name + " " + ex.Message);
                            return;
                        }

                        throw;
                    }

                    // The old file is deleted before the move because File.Move does not overwrite
                    // an existing target.
                    if (File.Exists(fileLocal))
                    {
                        File.Delete(fileLocal);
                    }

                    File.Move(downloading, fileLocal);
                }
                finally
                {
                    // Runs on both success and failure, so no partial download is left behind.
                    TryDelete(downloading);
                }
            });
        }

        protected virtual bool TryDelete(string file)
        {
            try
            {
                // Returns true when the file is absent or was deleted, and false after logging a
                // warning; the callers here ignore the result.
                if (!File.Exists(file)) return true;
                File.Delete(file);
                return true;
            }
            catch (Exception ex)
            {
                _logManager.WriteWarning($"error trying to delete '{file}'.  {ex.GetType().Name} {ex.Message}");
                return false;
            }
        }

        [Log]
        protected virtual bool CalculateJit(bool useJitRaw, bool isolation, PackageXml packageXml, string childMountDir, out string debugMessage)
        {
            try
            {
                // Returns at the first reason against JIT: no JIT request and no isolation, then
                // no package.xml, then no links. debugMessage is set on every path and is null
                // only when JIT is used.
                if (!useJitRaw && !isolation)
                {
                    debugMessage = "UseJit == false and isolation == false, will not use jitcut";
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
                // Any unexpected error turns JIT off and records the reason, so package
                // translation carries on.
                debugMessage = "CalculateJit error " + ex.GetType().Name + " " + ex.Message + ", will not use jit";
                _logManager.WriteWarning(debugMessage);
                return false;
            }
        }
    }
}
