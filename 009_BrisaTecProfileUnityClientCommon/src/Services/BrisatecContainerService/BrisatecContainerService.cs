/*
 * Wraps a local Windows service known by one fixed name. Start, stop and status checks go through
 * IServiceManager, while every other operation builds a request model from its arguments and
 * passes it to IBrisatecContainerServiceWebClient, which makes the actual call. The only state is
 * the three dependencies injected in the constructor, so calls can come in any order. A few
 * methods do real work before delegating: parsing the offset list, mapping cloud credentials by
 * storage kind, and filling in per-shortcut defaults. Error handling differs by method: deleting a
 * shadow falls back to removing the file directly, and the bundle check turns HTTP status codes
 * into a boolean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService
{
    public class BrisatecContainerService : IBrisatecContainerService
    {
        /// <summary>
        /// Every IServiceManager call in this class targets this service name.
        /// </summary>
        private const string ServiceName = "BrisatecContainerService";

        private readonly IBrisatecContainerServiceWebClient _containerServiceWebClient;
        private readonly ILogManager _logManager;
        private readonly IServiceManager _serviceManager;


        /// <summary>
        /// Dependencies are stored without null checks, so a missing one only fails when a method
        /// first uses it.
        /// </summary>
        public BrisatecContainerService(ILogManager logManager, IBrisatecContainerServiceWebClient containerServiceWebClient, IServiceManager serviceManager)
        {
            _logManager = logManager;
            _containerServiceWebClient = containerServiceWebClient;
            _serviceManager = serviceManager;
        }

        #region Service
        [Log]
        public virtual bool IsRunning()
        {
            // Any other status returns false, including transitional ones such as StartPending.
            return _serviceManager.GetStatus(ServiceName) == ServiceControllerStatus.Running;
        }

        [Log]
        public virtual void Start()
        {
            // Start and Stop both pass the same 5000 to the service manager, which decides how to
            // use it.
            _serviceManager.Start(ServiceName, 5000);
        }

        [Log]
        public virtual void Stop()
        {
            _serviceManager.Stop(ServiceName, 5000);
        }
        #endregion

        #region Block Caching

        [Log(Args = true)]
        public virtual void SendCacheRequest(bool cacheAll, string localPath, string offsetList, ulong rateLimitKbps, int sessionId)
        {
            // A null offsetList leaves Offsets null in the request. That differs from the empty
            // list produced when the string holds no parseable entries.
            List<long> offset = null;
            if (offsetList != null)
            {
                // Example: "10, ,abc,20" splits into "10", " ", "abc", "20". The whitespace filter
                // drops " ", "abc" fails TryParse, is logged and becomes -1, and the final filter
                // leaves [10, 20]. Because -1 is the skip marker, a real "-1" entry is dropped
                // too.
                offset =
                    offsetList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Where(x => !string.IsNullOrWhiteSpace(x))
                        .Select(
                            s =>
                            {
                                long val;
                                if (long.TryParse(s, out val))
                                {
                                    return val;
                                }
                                _logManager.WriteDebug("encountered invalid entry in offsetList. '" + s + "'.  skipping.");
                                return -1;
                            })
                        .Where(val => val != -1)
                        .ToList();
            }

            var jsonRequest = new BlockCacheSpec
            {
                CacheAllBlocks = cacheAll,
                LocalPath = localPath,
                Offsets = offset,
                RateLimitKbps = rateLimitKbps
            };
            // The session id is sent alongside the spec rather than inside it.
            _containerServiceWebClient.PostCacheRequest(jsonRequest, sessionId);
        }

        #endregion Block Caching

        #region File Association

        [Log(Args = true)]
        public virtual void PostFileAssociation(AssociationModel associationModel)
        {
            _containerServiceWebClient.PostAssociations(associationModel);
        }
        #endregion File Association

        #region Throttling

        [Log]
        public virtual List<CacheJob> GetCacheJobs()
        {
            // The client's list is returned directly, with no filtering or copying here.
            return _containerServiceWebClient.GetCacheJobs();
        }

        [Log(Args = true)]
        public virtual void SetThrottleTarget(decimal target, int sessionId)
        {
            _containerServiceWebClient.PutRateLimit(target, sessionId);
        }

        #endregion Throttling

        #region DiskShadow

        [Log(Args = true)]
        public virtual void CreateShadowVhd(
            string region, string accessName, string secretCredential, string containerName, string remotePath, string kind,
            string localPath, int sessionid, DateTime lastModified, int memoryCacheSizeMiB)
        {
            // These fields are set for every kind. The timestamp is converted to UTC before taking
            // ticks, so a Local or Unspecified DateTime is shifted by the machine's offset, and
            // the service receives the same ticks regardless of time zone.
            var shadow = new DiskShadow
            {
                Kind = kind,
                LocalPath = localPath,
                RemotePath = remotePath,
                Region = region,
                LastModifiedTicks = lastModified.ToUniversalTime().Ticks,
                MemoryCacheSizeMiB = memoryCacheSizeMiB
            };
            // The kind is matched in lowercase, so "S3" or "AzureBlob" still match, but Kind keeps
            // the caller's casing. An unrecognised kind sets no credential or container fields and
            // is still posted. A null kind throws here, before anything is sent.
            switch (kind.ToLowerInvariant())
            {
                case "s3":
                    shadow.AwsAccessKey = accessName;
                    shadow.AwsSecretKey = secretCredential;
                    shadow.BucketName = containerName;
                    break;
                case "azureblob":
                    shadow.AzureBlobContainerName = containerName;
                    // For Azure, the account name and key are combined into a connection-string
                    // style value, while the container name goes in its own field.
                    shadow.AzureCredential = $"DefaultEndpointsProtocol=https;AccountName={accessName};AccountKey={secretCredential}";
                    break;
                case "googlecloud":
                    shadow.BucketName = containerName;
                    // The Google credential text is UTF-8 encoded and then Base64 encoded, so the
                    // JSON is sent as one opaque string.
                    string base64json = Convert.ToBase64String(Encoding.UTF8.GetBytes(secretCredential));
                    shadow.GoogleCredentialJson = base64json;
                    break;
            }
            _containerServiceWebClient.PostDiskShadow(shadow, sessionid);
        }

        [Log]
        public virtual void CreateShadowVhd(DiskShadow shadowDetails, int sessionId)
        {
            // This overload posts a shadow the caller has already built, with no per-kind
            // credential mapping.
            _containerServiceWebClient.PostDiskShadow(shadowDetails, sessionId);
        }

        [Log(Args = true)]
        public virtual List<DiskShadow> GetShadowedVhds()
        {
            return _containerServiceWebClient.GetDiskShadows();
        }

        [Log(Args = true)]
        public virtual void DeleteShadowVhd(string localPath, bool fakeLogoff)
        {
            // With fakeLogoff, the local file is removed before the service is asked to drop the
            // shadow. A missing file counts as success and the method continues.
            if (fakeLogoff)
            {
                _logManager.WriteDebug("fakeLogoff == true, if attempt to delete file failes, will not call DeleteDiskShadow");
                try
                {
                    if (File.Exists(localPath))
                    {
                        _logManager.WriteDebug($"deleting file '{localPath}'");
                        File.Delete(localPath);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"unable to delete file '{localPath}'.  {ex.GetType().Name} {ex.Message}");
                    // Returning here skips the service delete entirely whenever file removal fails
                    // in fakeLogoff mode.
                    return;
                }
            }
            try
            {
                // Only LocalPath is filled in, so the service must identify the shadow by its
                // local path alone.
                var shadow = new DiskShadow
                {
                    LocalPath = localPath
                };
                _containerServiceWebClient.DeleteDiskShadow(shadow);
            }
            catch (Exception ex)
            {
                // As a fallback, the file is deleted directly. A failure here is only logged, so
                // the method never throws to its caller.
                _logManager.WriteWarning($"an error occurred attempting to delete diskshadow '{localPath}', will attempt to delete file directly.  {ex.GetType().Name} {ex.Message}");
                try
                {
                    if (File.Exists(localPath))
                    {
                        _logManager.WriteDebug($"deleting file '{localPath}'");
                        File.Delete(localPath);
                    }
                }
                catch (Exception ex2)
                {
                    _logManager.WriteWarning($"unable to delete file '{localPath}'.  {ex2.GetType().Name} {ex2.Message}");
                }
            }
        }

        #endregion DiskShadow

        #region JitCut

        [Log(Args = true)]
        public virtual void JitPlayback(List<Link> links, string packagePath, string vhdMountDir, string vhdPath, bool isolation, bool isolationPrewarm, string packageIcoFile, int sessionid, int iconIndex = -1)
        {
            // Each call produces new shortcut Ids, because Translate generates GUIDs every time.
            JitCut jitCut = Translate(links, packagePath, vhdMountDir, vhdPath, isolation, isolationPrewarm, packageIcoFile, sessionid, iconIndex);
            _containerServiceWebClient.PostJitCuts(jitCut);
        }

        [Log(Args = true)]
        public virtual void ReverseJitPlayback(List<Link> links, string packagePath, string vhdMountDir, string vhdPath, string packageIcoFile)
        {
            // Reverse playback rebuilds the request with isolation off and session and icon index
            // set to -1. Its shortcut Ids are therefore new GUIDs, not the ones sent by
            // JitPlayback. The delete request is built from the same links and paths.
            JitCut jitCut = Translate(links, packagePath, vhdMountDir, vhdPath, false, false, packageIcoFile, -1, -1);
            _containerServiceWebClient.DeleteJitCuts(jitCut);
        }

        #endregion JitCut

        #region Hardlink
        [Log(Args = true)]
        public virtual void CreateHardLink(string link, string target, bool sessionIsolation)
        {
            var model = new VirtualFsEntry
            {
                Path = link,
                TargetPath = target
            };
            // Only the link path and its target go into the model.
            _containerServiceWebClient.PostReparse(model);
        }

        [Log(Args = true)]
        public virtual void DeleteHardLink(string link)
        {
            var model = new VirtualFsEntry
            {
                Path = link
            };
            // Deletion identifies the entry by Path alone. TargetPath is left unset.
            _containerServiceWebClient.DeleteReparse(model);
        }

        #endregion
        #region DLP Cloak

        [Log(Args = true)]
        public virtual void CloakPath(string path, bool isRegistry, int sessionId)
        {
            // isRegistry chooses the Reg or Fs type. The spec always lists exactly one session.
            var cloakSpec = new CloakSpec
            {
                Path = path,
                Type = isRegistry ? CloakPathType.Reg : CloakPathType.Fs,
                SessionIds = new List<int> { sessionId }
            };
            _containerServiceWebClient.PostCloakspecs(cloakSpec);
        }

        [Log(Args = true)]
        public virtual void DecloakPath(string path, bool isRegistry, int sessionId)
        {
            // Built the same way as in CloakPath, so a decloak request matches its cloak by path,
            // type and session.
            var cloakSpec = new CloakSpec
            {
                Path = path,
                Type = isRegistry ? CloakPathType.Reg : CloakPathType.Fs,
                SessionIds = new List<int> { sessionId }
            };
            _containerServiceWebClient.DeleteCloakspecs(cloakSpec);
        }

        [Log(Args = true)]
        public virtual void DecloakSession(int sessionId)
        {
            // Only the session id is passed, using the client's DeleteCloakspecs overload that
            // takes an int instead of a spec.
            _containerServiceWebClient.DeleteCloakspecs(sessionId);
        }
        #endregion DLP Cloak

        #region Limit Active Apps

        [Log(Args = true)]
        public virtual void CloakFlexapp(int capIndex, int sessionId)
        {
            // Cloaking is identified by the pair of CapIndex and session, and DecloakFlexapp sends
            // the same pair.
            var cloakSpec = new FlexappCloakSpec
            {
                CapIndex = capIndex,
                SessionId = sessionId
            };
            _containerServiceWebClient.PostCloakedFlexapps(cloakSpec);
        }

        [Log(Args = true)]
        public virtual void DecloakFlexapp(int capIndex, int sessionId)
        {
            var cloakSpec = new FlexappCloakSpec
            {
                CapIndex = capIndex,
                SessionId = sessionId
            };
            _containerServiceWebClient.DeleteCloakedFlexapps(cloakSpec);
        }

        [Log(Args = true)]
        public virtual List<string> GetActiveCapFiles()
        {
            var infoList = _containerServiceWebClient.GetActiveCapFiles();
            // If the client returns null, the result is null rather than an empty list. An empty
            // list stays empty.
            return infoList?.Select(x => x.CapFilePath).ToList();
        }

        #endregion Limit Active Apps

        #region FlexApp Redirection

        [Log(Args = true)]
        public virtual void Redirect(string sourceKey, string targetKey)
        {
            var model = new RedirectInfo
            {
                Source = sourceKey,
                Target = targetKey
            };
            _containerServiceWebClient.PostRedirectInfo(model);
        }

        [Log(Args = true)]
        public virtual void Unredirect(string sourceKey, string targetKey)
        {
            var model = new RedirectInfo
            {
                Source = sourceKey,
                Target = targetKey
            };
            _containerServiceWebClient.DeleteRedirectInfo(model);
        }

        #endregion FlexApp Redirection

        #region AppstreamInfo

        [Log(Args = true)]
        public virtual void AddAppStreamInfo(string id, string userSid, string displayName,
            string launchPath, string launchParams, string workingDirectory, string iconPath, int iconIndex)
        {
            // All values are copied unchanged into the model. Nothing is validated here.
            var model = new AppStreamInfo
            {
                Id = id,
                UserSid = userSid,
                DisplayName = displayName,
                LaunchPath = launchPath,
                LaunchParams = launchParams,
                WorkingDirectory = workingDirectory,
                IconPath = iconPath,
                IconIndex = iconIndex
            };
            _containerServiceWebClient.PostAppstreamInfo(model);
        }
        #endregion

        #region Bundle Check
        [Log(Args = true)]
        public virtual bool ValidateFlexAppOneExe(string file)
        {
            var model = new BundleCheck
            {
                FilePath = file
            };
            try
            {
                // The file counts as valid whenever the post completes without an exception. The
                // response body is not inspected.
                _containerServiceWebClient.PostBundleCheck(model);
                _logManager.WriteDebug("fa1 file is valid");
                return true;
            }
            catch (WebException wex)
            {
                // Response is null when the request failed before any HTTP reply. statusCode is
                // then null, so the check below returns false.
                HttpStatusCode? statusCode = (wex.Response as HttpWebResponse)?.StatusCode;
                if (statusCode == HttpStatusCode.Forbidden)
                {
                    // A Forbidden response is deliberately treated as valid and logged as a
                    // warning.
                    _logManager.WriteWarning($"response was Forbidden, will treat as valid. {wex.GetType().Name} {wex.Message}");
                    return true;
                }
                _logManager.WriteDebug($"status code {statusCode}, will treat as invalid. {wex.GetType().Name} {wex.Message}");
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions other than WebException are logged and rethrown, not turned into
                // false.
                _logManager.WriteError($"error, invalid. {ex.GetType().Name} {ex.Message}");
                throw;
            }
        }

        #endregion

        #region Private Methods

        private JitCut Translate(List<Link> links, string packagePath, string vhdMountDir, string vhdPath, bool isolation, bool isolationPrewarm, string packageIcoFile, int sessionId, int iconIndex = -1)
        {
            // The shortcuts come from LinkMapper, and the loop below overwrites their icon,
            // cleanup and Id fields.
            var jitCut = new JitCut
            {
                SessionId = sessionId,
                PackagePath = packagePath,
                VhdMountDir = vhdMountDir,
                VhdPath = vhdPath,
                Isolate = isolation,
                IsolationPreWarm = isolationPrewarm,
                Shortcuts = LinkMapper.Map(links)
            };
            // Set defaults for each shortcut
            for (int index = 0; index < jitCut.Shortcuts.Count; index++)
            {
                ShortCutInfo shortcut = jitCut.Shortcuts[index];
                shortcut.IconLocation = packageIcoFile;
                // An iconIndex of -1 means each shortcut uses its own position. For example, three
                // shortcuts get 0, 1 and 2, while iconIndex 4 gives all three the value 4.
                shortcut.IconIndex = iconIndex == -1 ? index : iconIndex;
                // NoCleanup is forced on for every shortcut, whatever the mapper produced.
                shortcut.NoCleanup = true;
                shortcut.Id = Guid.NewGuid().ToString();
            }
            _logManager.WriteDebug("jitcut:");
            Log(jitCut);
            return jitCut;
        }

        private static string ReplaceCaseInsensitive(string input, string search, string replacement)
        {
            return Regex.Replace(
                input,
                Regex.Escape(search),
                replacement.Replace("$", "$$"),
                RegexOptions.IgnoreCase
            );
        }

        /// <summary>
        /// Only a subset of the request is logged. PackagePath, SessionId and the shortcut Ids do
        /// not appear in this output.
        /// </summary>
        private void Log(JitCut jitCut)
        {
            _logManager.WriteDebug("VhdMountDir      = " + jitCut.VhdMountDir);
            _logManager.WriteDebug("VhdPath          = " + jitCut.VhdPath);
            _logManager.WriteDebug("Isolate          = " + jitCut.Isolate);
            _logManager.WriteDebug("IsolationPreWarm = " + jitCut.IsolationPreWarm);
            foreach (var shortcut in jitCut.Shortcuts)
            {
                _logManager.WriteDebug("   shortCutInfo:");
                _logManager.WriteDebug("   ShortcutLocation = " + shortcut.ShortcutLocation);
                _logManager.WriteDebug("   Target           = " + shortcut.Target);
                _logManager.WriteDebug("   Arguments        = " + shortcut.Arguments);
                _logManager.WriteDebug("   WorkingDirectory = " + shortcut.WorkingDirectory);
                _logManager.WriteDebug("   IconIndex        = " + shortcut.IconIndex);
                _logManager.WriteDebug("   IconLocation     = " + shortcut.IconLocation);
                _logManager.WriteDebug("   NoCleanup        = " + shortcut.NoCleanup);
            }
        }
        #endregion Private Methods
    }
}
