/*
 * Prepares and requests local shadow VHDs for packages through the container service, and deletes
 * them again. Create walks the packages and, for each one, decides whether a shadow is needed.
 * Cloud packages are described by a DiskShadow built from their remote path, holding storage kind,
 * bucket or container, key, region, credentials and a UTC last-modified stamp. When secondary
 * paths are configured for a remote path, a "Composite" shadow is built instead, holding an
 * ordered list of backings in which the backings that exist come first. Cache-mode packages
 * outside the cloud are requested as "cifs" shadows without credentials. Each level logs its own
 * errors, so failures show up as entries in the failed list or as log lines, not as exceptions.
 * ReadShadow starts an external reader on a shadow VHD with safely quoted arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.AzureCommon;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Model;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using S3Credential = BrisaTec.Sys.Io.Cloud.AmazonS3.S3Credential;
using S3Configuration = BrisaTec.Sys.Io.Cloud.AmazonS3.S3Configuration;
using BrisatecCredential = BrisaTec.ProfileUnity.Client.Common.Credential.LwCloud.AppCredentials;
using BrisaTec.ProfileUnity.Client.Common;

namespace BrisaTec.ProfileUnity.Client.Module.Dia {
    internal class ShadowManager : IShadowManager {
        readonly AzureCredential _azureCredential;
        readonly AzureConfiguration _azureConfiguration;
        readonly ICloudFileSystemReadOnly _fileSystem;
        readonly GoogleCredential _googleCredential;
        readonly ILogManager _logManager;
        readonly IBrisatecContainerService _brisatecContainerService;
        readonly S3Credential _s3Credential;
        readonly S3Configuration _s3Configuration;
        readonly ISecondaryPath _secondaryPath;
        readonly ICommandLineManager _commandLineManager;
        readonly IAppPaths _appPaths;

        public ShadowManager(AzureCredential azureCredential, AzureConfiguration azureConfiguration,
            ICloudFileSystemReadOnly fileSystem, GoogleCredential googleCredential, 
            ILogManager logManager, IBrisatecContainerService brisatecContainerService, IPrintManager printManager, 
            S3Credential s3Credential, S3Configuration s3Configuration, ISecondaryPath secondaryPath, ICommandLineManager commandLineManager,
            IAppPaths appPaths)
        {
            _azureCredential = azureCredential;
            _azureConfiguration = azureConfiguration;
            _fileSystem = fileSystem;
            _googleCredential = googleCredential;
            _logManager = logManager;
            _brisatecContainerService = brisatecContainerService;
            _s3Credential = s3Credential;
            _s3Configuration = s3Configuration;
            _secondaryPath = secondaryPath;
            _commandLineManager = commandLineManager;
            _appPaths = appPaths;
        }

        /// <summary>
        /// Exceptions raised while building or starting the command are logged and not rethrown.
        /// </summary>
        [Log(Args=true)]
        public virtual void ReadShadow(string shadowVhdPath, string blockList)
        {
            try
            {
                var exe = _appPaths.BrisatecReadShadowExe;
                // Each argument is quoted by QuoteArgument, so paths containing spaces, quotes or
                // trailing backslashes reach the executable as one argument each.
                var args = $"{QuoteArgument(shadowVhdPath)} {QuoteArgument(blockList)}";
                _commandLineManager.RunAsync(exe, args);
            }
            catch (Exception e)
            {
                _logManager.WriteError(e, $"ReadShadow failed for {shadowVhdPath}");
            }
        }

        /// <summary>
        /// Every package is timed under "CreateShadows". Any package whose shadow creation returns
        /// false or throws is added once to failedPackages.
        /// </summary>
        [Log]
        public virtual void Create(List<Package> packages, int sessionId, out List<Package> failedPackages)
        {
            failedPackages = new List<Package>();

            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            foreach (var package in packages)
            {
                try
                {
                    // An out parameter cannot be captured by a lambda in C#, so the list is copied
                    // to a local that the timed action can use. Both names refer to the same list.
                    var failedList = failedPackages;
                    ReportManager.TimeAction("CreateShadows", package.ParentVhdFileRemote, () => {
                        // The inner Create already turns exceptions into false. The outer catch
                        // below covers errors raised by the timing wrapper itself.
                        if (!Create(package, sessionId)) {
                            if (!failedList.Contains(package))
                            {
                                failedList.Add(package);
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed to create shadow '{package.ParentVhdFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping");
                    if (!failedPackages.Contains(package))
                    {
                        failedPackages.Add(package);
                    }
                }
            }
        }

        /// <summary>
        /// Deletion errors are only logged. Unlike Create, this reports no failed packages to the
        /// caller.
        /// </summary>
        [Log]
        public virtual void Delete(List<Package> packages)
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
                    Delete(package);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"failed to delete shadow '{package.ParentVhdFileRemote}', error '{e.GetType().Name}' '{e.Message}'");
                }
            }
        }

        [Log]
        protected virtual bool Create(Package package, int sessionId)
        {
            try
            {
                return CreateShadow(package, sessionId);
            }
            catch (Exception e)
            {
                _logManager.WriteError($"create shadow error '{package.ParentVhdFileRemote}', error '{e.GetType().Name}' '{e.Message}', skipping");
                return false;
            }
        }

        [Log]
        protected virtual void Delete(Package package)
        {
            try
            {
                // Shadows are identified by the package's local parent VHD path, the same
                // LocalPath that creation assigns.
                _brisatecContainerService.DeleteShadowVhd(package.ParentVhdFileLocal);
            }
            catch (Exception e)
            {
                _logManager.WriteError($"delete shadow error '{package.ParentVhdFileRemote}', error '{e.GetType().Name}' '{e.Message}'");
            }
        }

        /// <summary>
        /// Returns true when no work is needed or the request was sent, and false only when package
        /// metadata is missing. A package that is neither cloud nor cache mode needs no shadow and
        /// counts as success.
        /// </summary>
        [Log]
        protected virtual bool CreateShadow(Package package, int sessionId)
        {
            if (!package.IsCloud && !package.UseCacheMode)
            { 
                _logManager.WriteDebug("!package.IsCloud && !package.UseCacheMode, skipping");
                return true;
            }
            
            // PackageXml supplies DateModified for either branch below, so without it no shadow
            // can be described.
            if (package.PackageXml == null)
            {
                _logManager.WriteWarning("package.PackageXml == null, skipping");
                return false;
            }

            // An existing local file is treated as an existing shadow, so creation is skipped and
            // reported as success.
            if (System.IO.File.Exists(package.ParentVhdFileLocal))
            {
                _logManager.WriteDebug($"?shadow? file '{package.ParentVhdFileLocal}' already exists, skipping");
                return true;
            }

            // IsCloud is tested first, so a package that is both cloud and cache mode takes the
            // cloud branch.
            if (package.IsCloud)
            {
                _logManager.WriteDebug($"IsCloud : true for package '{package.ParentVhdFileRemote}'");
                // Backslashes become forward slashes so the cloud file system can parse the path
                // into bucket and key. For example, "a\b\c.vhd" becomes "a/b/c.vhd".
                var parentCloudVhdPath = package.ParentVhdFileRemote.Replace("\\", "/");
                CreateShadowForDisk(parentCloudVhdPath, package, sessionId);
            }
            else if (package.UseCacheMode)
            {
                _logManager.WriteDebug($"UseCacheMode : true for package '{package.ParentVhdFileRemote}'");
                // On-premises cache mode sends no credentials, so the credential arguments are
                // empty strings, with "cifs" as the kind and the package date as the modification
                // time.
                _brisatecContainerService.CreateShadowVhd(
                    "", // awsAccessKey,
                    "", // awsSecretKey,
                    "", // azureCredential,
                    "", // azureEndpointSuffix,
                    package.ParentVhdFileRemote, // remotePath,
                    "cifs", // kind,
                    package.ParentVhdFileLocal, // localPath,
                    sessionId,
                    package.PackageXml.DateModified
                );
            }

            return true;
        }


        /// <summary>
        /// Builds either a single-backing DiskShadow or a Composite one with ordered backings, then
        /// sends it to the container service. It returns early when the service already reports a
        /// matching shadow.
        /// </summary>
        [Log]
        protected virtual void CreateShadowForDisk(string remoteVhdPath, Package package, int sessionId)
        {

            var parsedKey = string.Empty;
            var shadowVhdExists = false;
            // The remote path is parsed only when shadows exist. A shadow counts as existing only
            // when both its local path and its remote key match this package.
            var shadowsList = _brisatecContainerService.GetShadowedVhds();
            if (shadowsList.Count > 0)
            {
                _fileSystem.Path.Parse(remoteVhdPath, out var unusedBucket, out var unusedHost, out parsedKey);
                if (shadowsList.Any(shadow => shadow.LocalPath == package.ParentVhdFileLocal 
                && shadow.RemotePath == parsedKey))
                {
                    shadowVhdExists = true;
                }
            }

            if (shadowVhdExists) 
            {
                _logManager.WriteDebug($"Found existing shadow for '{package.ParentVhdFileLocal}', will not create a new shadow");
                return;
            }

            DiskShadow diskShadow;
            // A non-empty list of alternative remote locations for this path switches to the
            // Composite layout below.
            var listOfPaths = _secondaryPath.Get(remoteVhdPath);
            if (listOfPaths != null && listOfPaths.Count > 0) // combining primary and secondary paths
            {
                _logManager.WriteDebug("Creating a list of secondary path information...");
                diskShadow = new DiskShadow
                {
                    Kind = "Composite",
                    LocalPath = package.ParentVhdFileLocal
                };

                bool hasPrimaryBacking = false;

                // The primary backing gets the package's local path, while secondary backings are
                // built with an empty local path. The Composite shadow carries the local path for
                // the disk as a whole.
                var backingData = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFileLocal, package.PackageXml.DateModified, package.IsLwCloud);
                bool exists = false;
                // An exception from Exists, for example from missing credentials, is treated as
                // "does not exist", so that backing is reordered rather than aborting creation.
                try { exists = _fileSystem.File.Exists(remoteVhdPath); }
                catch
                { _logManager.WriteDebug("Calling Exists for " + remoteVhdPath + " failed: check credentials"); }

                if (exists)
                {
                    _logManager.WriteDebug("Primary Backing exists at " + remoteVhdPath);
                    diskShadow.BackingList.Add(backingData); // as first choice
                    hasPrimaryBacking = true;
                }

                // This tracks whether index 0 already holds a backing that exists. Only the first
                // existing secondary can take that slot, and secondaries that do not exist are
                // left out entirely.
                bool hasFirstOrderEntry = hasPrimaryBacking;

                foreach (var path in listOfPaths)
                {
                    var secondaryShadowData = CreateDiskShadowData(path, string.Empty, package.PackageXml.DateModified, package.IsLwCloud);
                    _logManager.WriteDebug("Secondary path -" + path + " for " + package.ParentVhdFileLocal + " getting added...");
                    if (secondaryShadowData != null) 
                    {
                        _logManager.WriteDebug("Shadow data successfully created for " + secondaryShadowData.RemotePath);
                        bool exists2 = false;
                        try { exists2 = _fileSystem.File.Exists(path); }
                        catch
                        { _logManager.WriteDebug("Calling Exists for " + path + " failed: check credentials"); }

                        if (exists2)
                        {
                            if (!hasFirstOrderEntry)
                            {
                                _logManager.WriteDebug("Adding Secondary backing '" + path + "' as first choice due to missing primary backing");
                                hasFirstOrderEntry = true;
                                diskShadow.BackingList.Insert(0, secondaryShadowData); // in the case a primary backing does not exist
                            } 
                            else
                            {
                                diskShadow.BackingList.Add(secondaryShadowData);
                            }
                        }
                    }
                }

                // the primary backing goes to the end of the list when it was not found
                if (hasPrimaryBacking == false)
                {
                    // For example, with the primary missing and secondaries A and B both existing,
                    // the list becomes [A, B, primary]. With the primary and A existing and B
                    // missing, it is [primary, A]. With nothing existing, it is just [primary].
                    diskShadow.BackingList.Add(backingData); 
                }
            }
            else
            {
                // if we don't have a secondary path, proceed as usual.
                diskShadow = CreateDiskShadowData(remoteVhdPath, package.ParentVhdFileLocal, package.PackageXml.DateModified, package.IsLwCloud);
            }

            // A single request covers both layouts, keyed by the session id passed into Create.
            _brisatecContainerService.CreateShadowVhd(diskShadow, sessionId);
        }

        /// <summary>
        /// The kind and credentials are chosen from the path's storage type: S3, then Azure, then
        /// Google, then a non-cloud path as "cifs". LastModifiedTicks comes from the UTC form of
        /// the date, so the value does not depend on the machine's time zone.
        /// </summary>
        private DiskShadow CreateDiskShadowData(string pathToShadow, string localPath, DateTime lastModified, bool isLwCloud)
        {
            _fileSystem.Path.Parse(pathToShadow, out var remoteBucket, out var host, out var remoteKey);
            var region = _fileSystem.Directory.GetRegion(pathToShadow);
    
            var diskShadow = new DiskShadow
            {
                Region = region,
                RemotePath = remoteKey,
                LocalPath = localPath,
                LastModifiedTicks = lastModified.ToUniversalTime().Ticks
            };

            if (_fileSystem.Path.IsS3(pathToShadow))
            {
                // Packages flagged IsLwCloud use the static AppCredentials keys. All other S3
                // paths use the injected S3Credential, and both share the configured service URL.
                if (isLwCloud)
                {
                    diskShadow.AwsAccessKey = BrisatecCredential.AccessKey;
                    diskShadow.AwsSecretKey = BrisatecCredential.SecretKey;
                }
                else
                {
                    diskShadow.AwsAccessKey = _s3Credential.AccessKey;
                    diskShadow.AwsSecretKey = _s3Credential.SecretKey;
                }
                
                diskShadow.Kind = "s3";
                diskShadow.BucketName = remoteBucket;
                diskShadow.AwsServiceUrl = _s3Configuration.ServiceUrl;
            }
            else if (_fileSystem.Path.IsAzure(pathToShadow))
            {
                // A configured SAS URI takes precedence. It is rewritten to target the container
                // and sent as the credential, replacing account name and key.
                if (!string.IsNullOrEmpty(_azureCredential.AzureSasUri))
                {
                    _logManager.WriteDebug("sending create shadow the sas url instead of account name and key");
                    diskShadow.AzureCredential = SasUri(_azureCredential.AzureSasUri, remoteBucket, null);
                }
                else
                {
                    // Without a SAS URI, a standard Azure storage connection string is built from
                    // the account name, key and configured endpoint suffix.
                    diskShadow.AzureCredential = $"DefaultEndpointsProtocol=https;AccountName={_azureCredential.AccountName};AccountKey={_azureCredential.AccountKey};EndpointSuffix={_azureConfiguration.EndpointSuffix}";
                }
                diskShadow.Kind = "azureBlob";
                diskShadow.AzureBlobContainerName = remoteBucket;
                diskShadow.AzureEndpointSuffix = _azureConfiguration.EndpointSuffix;
            }
            else if (_fileSystem.Path.IsGoogle(pathToShadow))
            {
                // The Google credentials JSON is sent Base64-encoded from its UTF-8 bytes.
                var json = Convert.ToBase64String(Encoding.UTF8.GetBytes(_googleCredential.CredentialsJson));
                diskShadow.GoogleCredentialJson = json;
                diskShadow.Kind = "googlecloud";
                diskShadow.BucketName = remoteBucket;
            }
            else if (!_fileSystem.Path.IsCloud(pathToShadow))
            {
                // if it doesn't look like a cloud path,
                // it's assumed to be on-prem.
                diskShadow.Kind = "cifs";
            }
            // A cloud path that matches none of the three providers leaves Kind unassigned by this
            // method.
            return diskShadow;
        }

        /// <summary>
        /// With a null key, as in the only call here, the result for base part "B/", query "Q" and
        /// container "c" is "B/c?restype=container&amp;comp=list&amp;Q". With a key k, it is
        /// "B/c/k?Q".
        /// </summary>
        private string SasUri(string initialSasUri, string container, string key)
        {
            // Either initialSasUri or container is required, but key is optional
            if (string.IsNullOrEmpty(initialSasUri)) return initialSasUri;
            if (string.IsNullOrEmpty(container)) return initialSasUri;

            // RemoveEmptyEntries drops empty pieces, so the URI must split into exactly one path
            // part and one query part, or an exception is thrown.
            var uriParts = initialSasUri.Split(new[] {"?"}, StringSplitOptions.RemoveEmptyEntries);

            // This is either an accountSasUri  (https://<accountName>.blob.core.windows.net/?...)
            // or a containerSasUri (https://<accountName>.blob.core.windows.net/containerName?...)
            if (uriParts.Length != 2) throw new ArgumentException(@"unexpected initialSasUri");

            // Key is always required for an accountSasUri
            var result = string.IsNullOrEmpty(key)
                ? uriParts[0] + container + "?restype=container&comp=list&" + uriParts[1]
                : uriParts[0] + container + "/" + key + "?" + uriParts[1];

            // Both URIs are masked before logging so the signature value never reaches the log.
            _logManager.WriteDebug($"using initialSasUri={MaskSasUri(initialSasUri)}");
            _logManager.WriteDebug($"using usedSasUri={MaskSasUri(result)}");
            return result;
        }

        /// <summary>
        /// Everything from the first "sig=" onward, matched case-insensitively, is replaced by
        /// "sig=XXX", which also drops any parameters after it. The input must contain "sig=".
        /// </summary>
        private static string MaskSasUri(string sasUri)
        {
            var split = sasUri.IndexOf("sig=", StringComparison.InvariantCultureIgnoreCase);
            return sasUri.Substring(0, split) + @"sig=XXX";
        }

        /// <summary>
        /// Quotes one value for a Windows command line. An empty or null value becomes a literal
        /// pair of quotes, so the argument is still passed.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value)) return "\"\"";
            // Backslashes right before a quote are doubled and the quote is escaped. For example,
            // a\"b becomes a\\\"b.
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote. For
            // example, C:\dir\ ends up as "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
