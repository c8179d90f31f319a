/*
 * Registers per-user shell open commands for the file associations in each package's XML and posts
 * each association to the container service. Associate resolves the current Windows user to a SID
 * once. For each package and each association, it writes a command under
 * HKEY_CURRENT_USER\Software\Classes that launches the JitCut executable with the package XML
 * path, the link index and the opened file. It then posts an AssociationModel carrying that ProgID
 * and the SID, timed through the static ReportManager under the PostAssociations group. An
 * exception aborts only the package it occurs in; it is logged and the next package is handled.
 */
using BrisaTec.ProfileUnity.Client.Common.Files.PackageXml;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService.Model;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.FlexApp
{
    public class FileAssociationManager : IFileAssociationManager
    {
        readonly IRegistryManager _registryManager;
        readonly ILogManager _logManager;
        readonly IBrisatecContainerService _brisatecContainerService;
        readonly IAppPaths _appPaths;

        public FileAssociationManager(IRegistryManager registryManager, ILogManager logManager, IBrisatecContainerService brisatecContainerService, IAppPaths appPaths)
        {
            _registryManager = registryManager;
            _logManager = logManager;
            _brisatecContainerService = brisatecContainerService;
            _appPaths = appPaths;
        }
        
        [LogAttribute]
        public virtual void Associate(List<PuncPackage> packages)
        {
            // An empty list returns before any identity lookup, but a null list is not guarded and
            // makes Any throw.
            if (!packages.Any())
            {
                _logManager.WriteDebug("no packages, done.");
                return;
            }

            var currentUserNt = WindowsIdentity.GetCurrent();
            // A null identity becomes an empty name, which TryGetSecurityIdentifier maps to null,
            // so both cases end at the SID check below.
            var currentUser = currentUserNt == null ? "" : currentUserNt.Name;
            _logManager.WriteDebug("currentUser    : " + currentUser);

            var currentUserSid = TryGetSecurityIdentifier(currentUser);
            _logManager.WriteDebug($"currentUserSid : {currentUserSid}");

            // Without a SID nothing is done for any package, not even the registry writes, because
            // every posted model needs the user's SID.
            if (currentUserSid == null)
            {
                _logManager.WriteWarning("could not find user, will not post file associations");
                return;
            }

            foreach (var package in packages)
            {
                _logManager.WriteInfo("PostFileAssociations posting for ParentDiskFileLocal: " + package.ParentDiskFileLocal);

                try
                {
                    if (package.PackageXml == null)
                    {
                        _logManager.WriteWarning("package for ParentDiskFileLocal: '" + package.ParentDiskFileLocal + "' is missing package xml, will not post file associations");
                        continue;
                    }

                    // A PackageXml of another type throws InvalidCastException here, which the
                    // per-package catch logs before moving on.
                    var packageXml = (PackageXmlV2)package.PackageXml;
                    if (packageXml.FileAssociations == null || packageXml.FileAssociations.Count == 0)
                    {
                        _logManager.WriteWarning("package for ParentDiskFileLocal: '" + package.ParentDiskFileLocal + "' PackageXml.FileAssociations is null or empty, will not post file associations");
                        continue;
                    }

                    foreach (FileAssociation fileAssociation in packageXml.FileAssociations)
                    {
                        string extension;
                        // Browser associations always use ".html" for the ProgID, even if
                        // Extensions is null or lists other entries; Extensions is still passed to
                        // the model as it is.
                        if (fileAssociation.SetBrowser)
                        {
                            extension = ".html";
                        }
                        else
                        {
                            if (fileAssociation.Extensions == null || fileAssociation.Extensions.Count == 0)
                            {
                                _logManager.WriteWarning($"package for ParentDiskFileLocal: '{package.ParentDiskFileLocal}', file association with link index '{fileAssociation.LinkIndex}' is missing Extensions, will not post file associations");
                                // This continue skips only the current association; the package's
                                // other associations are still processed.
                                continue;
                            }
                            // Only the first extension names the ProgID, while the whole list goes
                            // to the model; for Extensions [".docx", ".doc"] the ProgID is
                            // "Flexapp.docx" and the key is
                            // HKEY_CURRENT_USER\Software\Classes\Flexapp.docx\shell\open\Command.
                            extension = fileAssociation.Extensions[0];
                        }

                        var flexappExtension = "Flexapp" + extension;
                        var keyFullName = $"HKEY_CURRENT_USER\\Software\\Classes\\{flexappExtension}\\shell\\open\\Command";
                        // With link index 3 this reads "<JitCutExe>" "<XmlFileLocal>" 3
                        // /args:"%1", where %1 is the Windows shell placeholder for the path of
                        // the file being opened.
                        var command = $"\"{_appPaths.JitCutExe}\" \"{package.XmlFileLocal}\" {fileAssociation.LinkIndex} /args:\"%1\"";

                        _logManager.WriteDebug("key : " + keyFullName);
                        _logManager.WriteDebug("cmd : " + command);

                        // Removing the existing Command key and its subtree first drops anything
                        // left under it by an earlier run before the value is written again.
                        if (_registryManager.HasKey(keyFullName, RegistryView.Default))
                        {
                            _registryManager.DeleteSubKeyTree(keyFullName, RegistryView.Default);
                        }

                        // A null value name denotes the key's default value, which is the value
                        // the shell runs for the open verb.
                        _registryManager.SetValue(keyFullName, null, command, RegistryValueKind.String, RegistryView.Default);

                        var model = new AssociationModel
                        {
                            Extensions = fileAssociation.Extensions,
                            ProgID = flexappExtension,
                            UserSID = currentUserSid.ToString(),
                            SetBrowser = fileAssociation.SetBrowser
                        };

                        // The registry key is already written when this post runs; if the post
                        // throws, the exception leaves TimeAction and skips the package's
                        // remaining associations.
                        ReportManager.TimeAction(
                            ReportManager.PostAssociations,
                            package.ParentDiskFileLocal,
                            () =>
                            {
                                _brisatecContainerService.PostFileAssociation(model);
                            });
                    }
                }
                catch (Exception e)
                {
                    // Only the exception type and message are logged, not the stack trace.
                    _logManager.WriteError("PostFileAssociations failure for '" + package.ParentDiskFileLocal + "', error '" + e.GetType().Name + "' '" + e.Message + "', continuing.");
                }

                // Logged once per package, after either success or a caught failure.
                _logManager.WriteInfo("PostFileAssociations returning");
            }
        }

        /// <summary>
        /// Any translation failure, such as an account that cannot be mapped, is swallowed and
        /// returned as null, just like an empty name, so the caller needs only one null check.
        /// </summary>
        SecurityIdentifier TryGetSecurityIdentifier(string user)
        {
            try
            {
                return string.IsNullOrEmpty(user) ? null : (SecurityIdentifier) new NTAccount(user).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
