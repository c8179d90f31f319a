/*
 * Creates and deletes local shadow disks for remote parent disks of packages by asking the
 * container service. The public Create walks a package list, times each package and collects the
 * failures. The protected Create tries the primary Azure credential first, then retries with the
 * secondary one for Azure paths. CreateShadow skips packages that need no shadow and reuses a
 * matching existing shadow. Otherwise it chooses which remote file to shadow and builds a
 * DiskShadow description through CreateShadowForDisk and CreateDiskShadowData. Existing shadows
 * are found by comparing the container service's list with the local path and the parsed key of
 * the remote path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using static BrisaTec.ProfileUnity.Client.Common.Credential.LwCloud;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public class ShadowManager : IShadowManager
    {
        /// <summary>
        /// Primary Azure credential, used for every first attempt; the secondary credential below
        /// is used only on the retry in the protected Create.
        /// </summary>
        private readonly AzureCredential _azureCredential;
        private readonly AzureSecondaryCredential _azureSecondaryCredential;
        private readonly AzureConfiguration _azureConfiguration;
        /// <summary>
        /// Handles path parsing, region lookup and existence checks for all paths, except existence
        /// checks on the vendor download host, which TryCloudFileExists sends to
        /// _fileSystemLwCloud.
        /// </summary>
        private readonly ICloudFileSystemReadOnly _fileSystem;
        private readonly ICloudFileSystemLwCloud _fileSystemLwCloud;
        private readonly GoogleCredential _googleCredential;
        private readonly ILogManager _logManager;
        private readonly IBrisatecContainerService _brisatecContainerService;
        private readonly Sys.Io.Cloud.AmazonS3.S3Credential _s3Credential;
        private readonly Sys.Io.Cloud.AmazonS3.S3Configuration _s3Configuration;
        /// <summary>
        /// Supplies extra remote locations for a disk; a non-empty result makes CreateShadowForDisk
        /// build a Composite shadow with several backings.
        /// </summary>
        private readonly ISecondaryPath _secondaryPath;

        public ShadowManager(AzureCredential azureCredential, AzureSecondaryCredential azureSecondaryCredential,
            AzureConfiguration azureConfiguration, ICloudFileSystemReadOnly fileSystem, ICloudFileSystemLwCloud fileSystemLwCloud,
            GoogleCredential googleCredential, ILogManager logManager, IBrisatecContainerService brisatecContainerService,
            Sys.Io.Cloud.AmazonS3.S3Credential s3Credential, Sys.Io.Cloud.AmazonS3.S3Configuration s3Configuration, ISecondaryPath secondaryPath)
        {
            _azureCredential = azureCredential;
            _azureSecondaryCredential = azureSecondaryCredential;
            _azureConfiguration = azureConfiguration;
            _fileSystem = fileSystem;
            _fileSystemLwCloud = fileSystemLwCloud;
            _googleCredential = googleCredential;
            _logManager = logManager;
            _brisatecContainerService = brisatecContainerService;
            _s3Credential = s3Credential;
            _s3Configuration = s3Configuration;
            _secondaryPath = secondaryPath;
        }

        [Log]
        public virtual void Create(List<PuncPackage> packages, int sessionId, out List<PuncPackage> failedPackages)
        {
            // Assigned before the early return, so callers get an empty list rather than null when
            // there is nothing to do.
            failedPackages = new List<PuncPackage>();

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // A lambda cannot capture an out parameter, so the list is read through this
                    // local, which refers to the same list object.
                    var failedList = failedPackages;
                    // Runs the per-package create inside a timing report; a false result marks the
                    // package failed, and the Contains check keeps a package that appears twice in
                    // the input from being listed twice.
                    ReportManager.TimeAction("CreateShadows", package.ParentDiskFileRemote, () =>
                    {
                        if (!Create(package, sessionId) && !failedList.Contains(package))
                        {
                            failedList.Add(package);
                        }
                    });
                }
                catch (Exception e)
                {
                    // Covers exceptions that escape the timed action; the message is stored on the
                    // package, and the loop goes on with the next package.
                    var msg = $"ShadowManager.Create failed to create shadow '{package.ParentDiskFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping";
                    _logManager.WriteError(msg);
                    package.ExceptionMessage = msg;
                    if (!failedPackages.Contains(package))
                    {
                        failedPackages.Add(package);
                    }
                }
            }
        }

        [Log]
        public virtual void Delete(List<PuncPackage> packages, bool fakeLogoff)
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
                    // Each package is deleted on its own, so one failure does not stop the others;
                    // the inner Delete already catches and logs its own errors.
                    Delete(package, fakeLogoff);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed to delete shadow '{package.ParentDiskFileRemote}', error '{e.GetType().Name}' '{e.Message}'");
                }
            }
        }

        [Log]
        protected virtual bool Create(PuncPackage package, int sessionId)
        {
            try
            {
                // The result of the first attempt is returned as is, even when false; only an
                // exception leads on to the retry below.
                return CreateShadow(package, sessionId, _azureCredential);
            }
            catch (Exception e)
            {
                _logManager.WriteError($"create shadow error '{package.ParentDiskFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping");
            }

            // The retry needs valid secondary credentials and an Azure remote parent path; for
            // example, an S3 package whose first attempt threw returns false with no second try.
            var azureSecondaryCredsArePresent = CloudCredentials.ValidAzureCreds(_azureSecondaryCredential);
            var packagePathIsAzure = _fileSystem.Path.IsAzure(package.ParentDiskFileRemote);

            _logManager.WriteDebug($"azureSecondaryCredsArePresent : {azureSecondaryCredsArePresent}");
            _logManager.WriteDebug($"packagePathIsAzure            : {packagePathIsAzure}");

            if (azureSecondaryCredsArePresent && _fileSystem.Path.IsAzure(package.ParentDiskFileRemote))
            {
                try
                {
                    _logManager.WriteDebug("calling CreateShadow a second time with azure secondary creds");
                    return CreateShadow(package, sessionId, _azureSecondaryCredential);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"create shadow error (secondary creds) '{package.ParentDiskFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping");
                }
            }

            return false;
        }

        [Log]
        protected virtual void Delete(PuncPackage package, bool fakeLogoff)
        {
            try
            {
                // Deletion is keyed by the local parent disk path, while the error message names
                // the remote path.
                _brisatecContainerService.DeleteShadowVhd(package.ParentDiskFileLocal, fakeLogoff);
            }
            catch (Exception e)
            {
                _logManager.WriteError($"delete shadow error '{package.ParentDiskFileRemote}', error '{e.GetType().Name}' '{e.Message}'");
            }
        }

        [Log]
        protected virtual bool CreateShadow(PuncPackage package, int sessionId, AzureCredential azureCredential)
        {
            // A package that is not cloud, not cache mode and not VHDXO needs no shadow, and
            // skipping it counts as success.
            if (!package.IsCloud && !package.UseCacheMode && !package.IsVhdxO)
            {
                _logManager.WriteDebug("!package.IsCloud && !package.UseCacheMode, skipping");
                return true;
            }

            // PackageXml supplies DateModified and MemoryCacheSizeMiB for the shadow request, so
            // without it the package fails.
            if (package.PackageXml == null)
            {
                _logManager.WriteWarning("package.PackageXml == null, skipping");
                return false;
            }

            // A local parent file is kept only if the container service still lists a shadow for
            // it; otherwise the stale local parent and child disk are removed before a new shadow
            // is made.
            if (System.IO.File.Exists(package.ParentDiskFileLocal))
            {
                _logManager.WriteDebug($"ParentDiskFileLocal : true");

                var foundShadow = ShadowExists(package.ParentDiskFileRemote, package.ParentDiskFileLocal);
                if (!foundShadow)
                {
                    _logManager.WriteDebug($"foundShadow : false, will delete ParentDiskFileLocal, ChildVhdFile");
                    TryDelete(package.ParentDiskFileLocal);
                    TryDelete(package.ChildVhdFile);
                }
                else
                {
                    _logManager.WriteDebug($"shadow file '{package.ParentDiskFileLocal}' already exists, and foundShadow is true, skipping");
                    return true;
                }
            }

            if (package.IsCloud)
            {
                _logManager.WriteDebug($"IsCloud : true for package '{package.ParentDiskFileRemote}'");

                // if not found default to copy off the disk file

                string toUse = null;
                // Candidates are tried in order: the alternate data file beside the parent, the
                // parent itself, then a guessed .fa1 file. For example, parent dir/app.vhdx with
                // no alternate name and no reachable parent checks dir/app.fa1.
                var dir = _fileSystem.Path.GetDirectoryName(package.ParentDiskFileRemote);
                string altDataFileNameAndPath = null;
                if (!string.IsNullOrEmpty(package.AltDataFileName))
                {
                    // Backslashes become forward slashes so the candidate path uses one separator
                    // style.
                    altDataFileNameAndPath = _fileSystem.Path.Combine(dir, package.AltDataFileName).Replace(@"\", "/");
                    var altDataFileNameAndPathExists = TryCloudFileExists(altDataFileNameAndPath);
                    _logManager.WriteDebug($"altDataFileNameAndPath            : '{altDataFileNameAndPath}'");
                    _logManager.WriteDebug($"altDataFileNameAndPathExists      : '{altDataFileNameAndPathExists}'");
                    if (altDataFileNameAndPathExists)
                    {
                        _logManager.WriteDebug("using altDataFileNameAndPath to make shadow");
                        toUse = altDataFileNameAndPath;
                    }
                }
                if (toUse == null)
                {
                    var parentDiskFileRemoteExists = TryCloudFileExists(package.ParentDiskFileRemote);
                    _logManager.WriteDebug($"package.ParentDiskFileRemote       : '{package.ParentDiskFileRemote}'");
                    _logManager.WriteDebug($"parentDiskFileRemoteExists         : '{parentDiskFileRemoteExists}'");
                    if (parentDiskFileRemoteExists)
                    {
                        _logManager.WriteDebug("using ParentDiskFileRemote to make shadow");
                        toUse = package.ParentDiskFileRemote.Replace(@"\", "/");
                    }
                    else
                    {
                        // The guess keeps the parent's file name without its extension and adds
                        // .fa1 in the same directory.
                        var altDataFileNameAndPathGuess = System.IO.Path.GetFileNameWithoutExtension(package.ParentDiskFileRemote) + ".fa1";
                        var altDataFileNameAndPathGuessTmp = _fileSystem.Path.Combine(dir, altDataFileNameAndPathGuess).Replace(@"\", "/");
                        var altDataFileNameAndPathGuessExists = TryCloudFileExists(altDataFileNameAndPathGuessTmp);
                        _logManager.WriteDebug($"altDataFileNameAndPathGuess       : '{altDataFileNameAndPathGuessTmp}'");
                        _logManager.WriteDebug($"altDataFileNameAndPathGuessExists : '{altDataFileNameAndPathGuessExists}'");
                        if (altDataFileNameAndPathGuessExists)
                        {
                            _logManager.WriteDebug("using altDataFileNameAndPathGuess to make shadow");
                            toUse = altDataFileNameAndPathGuessTmp;
                        }
                        // this really can only happen when no network
                        else
                        {
                            _logManager.WriteWarning("couldn't find altDataFileNameAndPath or ParentDiskFileRemote or altDataFileNameAndPathGuess with which to make a shadow (could be offline?)");
                            // When no candidate was found, the given alternate name is preferred
                            // over the parent path, even though neither could be confirmed.
                            if (!string.IsNullOrEmpty(altDataFileNameAndPath))
                            {
                                _logManager.WriteDebug("using altDataFileNameAndPath to make shadow (even tho we could not find it)");
                                toUse = altDataFileNameAndPath;
                            }
                            else
                            {
                                _logManager.WriteDebug("using ParentDiskFileRemote to make shadow (even tho we could not find it)");
                                toUse = package.ParentDiskFileRemote.Replace(@"\", "/");
                            }
                        }
                    }
                }

                _logManager.WriteDebug($"Creating cloud shadow to '{toUse}'");
                _logManager.WriteDebug($"Creating cloud shadow to '{package.DiskShadowHashKey}'");

                // The resolved candidate, not always the parent path, is what gets shadowed and
                // matched against existing shadows.
                CreateShadowForDisk(toUse, package, sessionId, azureCredential);
            }
            else if (package.UseCacheMode || package.IsVhdxO)
            {
                _logManager.WriteDebug($"UseCacheMode : {package.UseCacheMode}, IsVhdxO : {package.IsVhdxO} for package '{package.ParentDiskFileRemote}'");
                // Cache mode and VHDXO shadows are sent as cifs with empty credential fields and
                // use the remote parent path directly.
                _brisatecContainerService.CreateShadowVhd("", "", "", "", package.ParentDiskFileRemote, "cifs",
                    package.ParentDiskFileLocal, sessionId, package.PackageXml.DateModified, package.PackageXml.MemoryCacheSizeMiB);
            }

            // Reaching here counts as success, even when the cloud branch fell back to a path it
            // could not find.
            return true;
        }

        private bool TryCloudFileExists(string path)
        {
            // Any exception from the existence check, such as a network failure, counts as not
            // found, which moves CreateShadow on to its fallback candidates.
            try
            {
                // when path is to the vendor download host - use these creds instead of general cloud creds
                if (path.Contains("download.vendor.example"))
                {
                    return _fileSystemLwCloud.File.Exists(path);
                }
    
                return _fileSystem.File.Exists(path);
            }
            catch (Exception e)
            {
                _logManager.WriteDebug($"ShadowManager.TryCloudFileExists failed with '{e.GetType().Name}' '{e.Message}', assuming false");
                return false;
            }
        }

        [Log]
        public virtual void ClearShadowCache()
        {
            // Fixed cache directory; if listing it throws, nothing is deleted and only an info
            // line is logged.
            var directory = @"c:\diskshadowdata\cache";
            _logManager.WriteDebug($"searching directory '{directory}' for files to delete");

            string[] files;
            try
            {
                files = System.IO.Directory.GetFiles(directory);
            }
            catch (Exception)
            {
                _logManager.WriteInfo("Directory not found, nothing to delete.");
                files = null;
            }

            if (files != null)
            {
                // Each file is deleted separately, so a file that cannot be deleted is logged and
                // the rest are still tried.
                foreach (var s in files)
                {
                    _logManager.WriteDebug($"deleting file '{s}'");
                    try
                    {
                        if (System.IO.File.Exists(s))
                            System.IO.File.Delete(s);
                    }
                    catch (Exception e)
                    {
                        _logManager.WriteDebug($"unable to delete file '{s}', '{e.GetType().Name}' '{e.Message}'");
                    }
                }
            }
        }

        [Log]
        public virtual string GetShadowHashKey(PuncPackage package)
        {
            // Only the key part of the parsed path is kept, matching how CreateDiskShadowData
            // fills RemotePath on the shadows it describes.
            _fileSystem.Path.Parse(package.ParentDiskFileRemote, out _, out _, out string parsedKey);

            _logManager.WriteDebug($" p.ParentDiskFileRemote : {package.ParentDiskFileRemote}");
            _logManager.WriteDebug($" p.ParentDiskFileLocal  : {package.ParentDiskFileLocal}");
            _logManager.WriteDebug($" parsedKey              : {parsedKey}");

            var shadows = _brisatecContainerService.GetShadowedVhds();
            foreach (var shadow in shadows)
            {
                _logManager.WriteDebug($" shadow.RemotePath : {shadow.RemotePath}");
                _logManager.WriteDebug($" shadow.LocalPath  : {shadow.LocalPath}");
                _logManager.WriteDebug($" shadow.HashKey    : {shadow.HashKey}");
            }

            // Returns null when no listed shadow matches both the local path and the parsed key;
            // when several match, the first one wins.
            var result = shadows.FirstOrDefault(diskShadow =>
                diskShadow.LocalPath == package.ParentDiskFileLocal && diskShadow.RemotePath == parsedKey);

            _logManager.WriteDebug($" result?.HashKey    : {result?.HashKey}");
            return result?.HashKey;
        }

        [Log]
        protected virtual bool ShadowExists(string remoteDiskPath, string parentVhdFileLocal)
        {
            // Uses the same match rule as GetShadowHashKey: same local path and same parsed key.
            _fileSystem.Path.Parse(remoteDiskPath, out _, out _, out string parsedKey);

            _logManager.WriteDebug($" ShadowExists.remoteVhdPath         : {remoteDiskPath}");
            _logManager.WriteDebug($" ShadowExists.parsedKey             : {parsedKey}");

            var foundShadow = false;
            var shadows = _brisatecContainerService.GetShadowedVhds();
            foreach (var shadow in shadows)
            {
                _logManager.WriteDebug($"   shadow.RemotePath : {shadow.RemotePath}");
                _logManager.WriteDebug($"   shadow.LocalPath  : {shadow.LocalPath}");
                _logManager.WriteDebug($"   shadow.HashKey    : {shadow.HashKey}");
            }

            // An empty shadow list gives false.
            if (shadows.Count > 0 && shadows.Any(diskShadow =>
                diskShadow.LocalPath == parentVhdFileLocal &&
                diskShadow.RemotePath == parsedKey))
            {
                foundShadow = true;
            }

            _logManager.WriteDebug($" ShadowExists.foundShadow : {foundShadow}");
            return foundShadow;
        }

        [Log]
        protected virtual void CreateShadowForDisk(string remoteDiskPath, PuncPackage package, int sessionId, AzureCredential azureCredential)
        {
            _logManager.WriteDebug($" remoteDiskPath         : {remoteDiskPath}");
            _logManager.WriteDebug($" p.ParentDiskFileRemote : {package.ParentDiskFileRemote}");
            _logManager.WriteDebug($" p.ParentDiskFileLocal  : {package.ParentDiskFileLocal}");
            _logManager.WriteDebug($" sessionId              : {sessionId}");

            // Checks against the resolved candidate path, so a shadow made from an alternate data
            // file is matched by that file's key rather than the parent's.
            if (ShadowExists(remoteDiskPath, package.ParentDiskFileLocal))
            {
                _logManager.WriteDebug($"Found existing shadow for '{package.ParentDiskFileLocal}', will not create a new shadow");
                return;
            }

            var secondaryPaths = _secondaryPath.Get(remoteDiskPath);

            DiskShadow diskShadowData;
            // A null or empty result means a single plain shadow; otherwise a Composite shadow
            // holds an ordered list of backings.
            if (secondaryPaths != null && secondaryPaths.Count > 0)
            {
                _logManager.WriteDebug("Creating a list of secondary path information...");
                diskShadowData = new DiskShadow
                {
                    Kind = "Composite",
                    LocalPath = package.ParentDiskFileLocal
                };
                var primaryAtStart = false;

                // Only the primary backing carries the local path; each secondary backing gets an
                // empty local path, and the composite itself holds the local path too.
                var diskShadowPrimary = CreateDiskShadowData(remoteDiskPath, azureCredential,
                package.ParentDiskFileLocal, package.PackageXml.DateModified, package.IsLwCloud, package.PackageXml.MemoryCacheSizeMiB);

                var primaryExists = false;
                try
                {
                    // A failing existence check counts as missing, so a credential problem moves
                    // the primary to the end of the list instead of stopping the create.
                    primaryExists = _fileSystem.File.Exists(remoteDiskPath);
                }
                catch
                {
                    _logManager.WriteDebug("Calling Exists for " + remoteDiskPath + " failed: check credentials");
                }

                if (primaryExists)
                {
                    _logManager.WriteDebug("Primary Backing exists at " + remoteDiskPath);
                    diskShadowData.BackingList.Add(diskShadowPrimary);
                    primaryAtStart = true;
                }
                // Tracks whether the front of the backing list is already taken by a backing that
                // exists.
                var firstBackingAdded = primaryAtStart;

                foreach (var path in secondaryPaths)
                {
                    var diskShadow = CreateDiskShadowData(path, azureCredential,
                        string.Empty, package.PackageXml.DateModified, package.IsLwCloud, package.PackageXml.MemoryCacheSizeMiB);

                    _logManager.WriteDebug("Secondary path -" + path + " for " + package.ParentDiskFileLocal + " getting added...");
                    if (diskShadow != null)
                    {
                        _logManager.WriteDebug("Shadow data successfully created for " + diskShadow.RemotePath);
                        var fileExists = false;
                        try
                        {
                            fileExists = _fileSystem.File.Exists(path);
                        }
                        catch
                        {
                            _logManager.WriteDebug("Calling Exists for " + path + " failed: check credentials");
                        }

                        if (fileExists)
                        {
                            // The first existing secondary goes to the front when the primary was
                            // missing, and later ones are appended; secondaries that do not exist
                            // are left out.
                            if (firstBackingAdded == false)
                            {
                                _logManager.WriteDebug("Adding Secondary backing '" + path +
                                                    "' as first choice due to missing primary backing");
                                firstBackingAdded = true;
                                diskShadowData.BackingList.Insert(0, diskShadow);
                            }
                            else
                            {
                                diskShadowData.BackingList.Add(diskShadow);
                            }
                        }
                    }
                }
                // A missing primary is still appended last. For example, primary missing, A
                // exists, B missing and C exists gives A, C, primary.
                if (!primaryAtStart)
                {
                    diskShadowData.BackingList.Add(diskShadowPrimary);
                }
            }
            else
            {
                _logManager.WriteDebug("no secondary paths");
                diskShadowData = CreateDiskShadowData(remoteDiskPath, azureCredential,
                    package.ParentDiskFileLocal, package.PackageXml.DateModified, package.IsLwCloud, package.PackageXml.MemoryCacheSizeMiB);
            }

            // The single call to the container service, made with either the composite or the
            // plain shadow description.
            _brisatecContainerService.CreateShadowVhd(diskShadowData, sessionId);
        }

        [Log(Args = true)]
        protected virtual DiskShadow CreateDiskShadowData(string pathToShadow, AzureCredential azureCredential, string localPath, DateTime lastModified, bool isLwCloud, int memoryCacheSizeMiB)
        {
            // Parse yields an unused first part, the container or bucket, and the key; the key
            // becomes RemotePath and the container names the bucket or blob container below.
            _fileSystem.Path.Parse(pathToShadow, out string _, out string container, out string key);
            var region = _fileSystem.Directory.GetRegion(pathToShadow);

            // The last-modified time is stored as UTC ticks, so the value does not depend on the
            // machine's time zone.
            var diskShadow = new DiskShadow
            {
                Region = region,
                RemotePath = key,
                LocalPath = localPath,
                LastModifiedTicks = lastModified.ToUniversalTime().Ticks,
                MemoryCacheSizeMiB = memoryCacheSizeMiB
            };

            // Provider checks run in order S3, Azure, Google, then non-cloud; a cloud path that
            // matches none of these leaves Kind unset.
            if (_fileSystem.Path.IsS3(pathToShadow))
            {
                _logManager.WriteDebug("path is s3");
                // isLwCloud switches from the configured S3 credential to AppCredentials from the
                // statically imported LwCloud type.
                if (isLwCloud)
                {
                    _logManager.WriteDebug("using lw s3 creds");
                    diskShadow.AwsAccessKey = AppCredentials.AccessKey;
                    diskShadow.AwsSecretKey = AppCredentials.SecretKey;
                }
                else
                {
                    _logManager.WriteDebug("using s3 creds");
                    diskShadow.AwsAccessKey = _s3Credential.AccessKey;
                    diskShadow.AwsSecretKey = _s3Credential.SecretKey;
                }
                diskShadow.Kind = "s3";
                diskShadow.BucketName = container;
                diskShadow.AwsServiceUrl = _s3Configuration.ServiceUrl;
            }
            else if (_fileSystem.Path.IsAzure(pathToShadow))
            {
                _logManager.WriteDebug("path is azure");
                // A SAS URI takes precedence over account name and key, and is rewritten to
                // address the container with no blob key.
                if (!string.IsNullOrEmpty(azureCredential.AzureSasUri))
                {
                    _logManager.WriteDebug("sending create shadow the sas url instead of account name and key");
                    diskShadow.AzureCredential = SasUri(azureCredential.AzureSasUri, container, null);
                }
                else
                {
                    // Builds a storage connection string from the account name, key and configured
                    // endpoint suffix.
                    diskShadow.AzureCredential = "DefaultEndpointsProtocol=https;AccountName=" + azureCredential.AccountName +
                                            ";AccountKey=" + azureCredential.AccountKey + ";EndpointSuffix=" +
                                            _azureConfiguration.EndpointSuffix;
                }
                diskShadow.Kind = "azureBlob";
                diskShadow.AzureBlobContainerName = container;
                diskShadow.AzureEndpointSuffix = _azureConfiguration.EndpointSuffix;
            }
            else if (_fileSystem.Path.IsGoogle(pathToShadow))
            {
                _logManager.WriteDebug("path is google");
                // The credentials JSON is encoded as UTF-8 bytes and sent as Base64 text.
                var jsonBytes =
                   System.Convert.ToBase64String(Encoding.UTF8.GetBytes(_googleCredential.CredentialsJson));
                diskShadow.GoogleCredentialJson = jsonBytes;
                diskShadow.Kind = "googlecloud";
                diskShadow.BucketName = container;
            }
            else if (!_fileSystem.Path.IsCloud(pathToShadow))
            {
                _logManager.WriteDebug("path is cifs");
                diskShadow.Kind = "cifs";
            }
            return diskShadow;
        }

        /// <summary>
        /// Any exception from the delete is logged at debug level and swallowed, so callers go on
        /// as if the file were gone.
        /// </summary>
        protected virtual void TryDelete(string file)
        {
            _logManager.WriteDebug($"ShadowManager.TryDelete '{file}'");
            try
            {
                System.IO.File.Delete(file);
            }
            catch (Exception e)
            {
                _logManager.WriteDebug($"ShadowManager.TryDelete '{file}' failed with {e.GetType().Name} {e.Message}");
            }
        }

        private string SasUri(string initialSasUri, string container, string key)
        {
            // An empty URI or an empty container is returned unchanged, with nothing logged.
            if (string.IsNullOrEmpty(initialSasUri))
            {
                return initialSasUri;
            }
            if (string.IsNullOrEmpty(container))
            {
                return initialSasUri;
            }
            var initialSplit = initialSasUri.Split(new[] { @"?" }, StringSplitOptions.RemoveEmptyEntries);
            // Splitting on '?' with empty entries removed must give exactly a base and a query; a
            // URI with no query, or with a second '?', throws here.
            if (initialSplit.Length != 2)
            {
                throw new ArgumentException("unexpected initialSasUri " + initialSasUri);
            }
            // The container is appended straight after the base, so the base must end with its
            // slash. For example, base/?token with container c gives
            // base/c?restype=container&comp=list&token, and with key k gives base/c/k?token.
            var usedSasUri = string.IsNullOrEmpty(key)
                ? $"{initialSplit[0]}{container}?restype=container&comp=list&{initialSplit[1]}"
                : $"{initialSplit[0]}{container}/{key}?{initialSplit[1]}";
            _logManager.WriteDebug($"using initialSasUri=" + MaskSasUri(initialSasUri));
            _logManager.WriteDebug($"using usedSasUri=" + MaskSasUri(usedSasUri));
            return usedSasUri;
        }

        private static string MaskSasUri(string sasUri)
        {
            // Everything from sig= onward is replaced by a placeholder, so the signature stays out
            // of the logs; any parameters after it are dropped from the log text too.
            var index = sasUri.IndexOf("sig=", StringComparison.Ordinal);
            return $"{sasUri.Substring(0, index)}sig=XXX";
        }
    }
}
