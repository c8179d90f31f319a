/*
 * Deploys the FlexApp zip into the FlexApp folder under the destination path. At the Deploy level
 * or above, it then locks down the restriction and elevation policy folders. Each folder loses its
 * inherited and explicit permissions and gets full control for SYSTEM and Administrators only,
 * passed on to its contents; files already in it get the same rules and Administrators as owner.
 * Failures are contained per folder and per file, so a problem with one is logged and the rest are
 * still processed.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.FlexApp
{
    internal class FlexAppZip : IFlexAppZip
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly string _destination;
        private readonly IFileInstaller _fileInstaller;
        private readonly InstallFlag _installFlag;
        private readonly ILogManager _logManager;
        private readonly string _source;
        private readonly string _version;
        private readonly string _versionFileName;
        private readonly string _zipFileName;


        public FlexAppZip(IFileInstaller fileInstaller, IConfigurationManager configurationManager, ILogManager logManager)
        {
            _fileInstaller = fileInstaller;
            _configurationManager = configurationManager;
            _logManager = logManager;
            _zipFileName = "flexapp.zip";
            var subfolder = "FlexApp";

            _installFlag = configurationManager.InstallFlexApp;
            _version = _configurationManager.FlexAppVersion;
            _versionFileName = _configurationManager.FlexAppVersionFileName;
            _source = _configurationManager.SourcePathCalculated;
            _destination = Path.Combine(_configurationManager.DestinationPathCalculated, subfolder);
        }


        [Log]
        public virtual void Install()
        {
            // Securing runs after extraction, so any files the zip placed in the policy folders
            // are covered by the per-file pass.
            _fileInstaller.InstallZip(_source, _destination, _version, _versionFileName, _zipFileName, _installFlag);
            if (ExtensionClass.AtLeast(_installFlag, InstallFlag.Deploy))
            {
                SecurePolicyFolders();
            }
        }


        [Log]
        public virtual void Uninstall()
        {
            // No install-flag check applies to removal.
            _fileInstaller.Uninstall(_destination);
        }


        [Log]
        protected virtual void SecurePolicyFolders()
        {
            var folders = new[]
            {
                Path.Combine(_destination, "policies\\restriction"),
                Path.Combine(_destination, "policies\\elevation")
            };

            foreach (var folder in folders)
            {
                try
                {
                    // An error on one folder is logged and the other folder is still secured.
                    SecurePolicyFolder(folder);
                }
                catch (Exception e)
                {
                    _logManager.WriteError($"unable to secure policy folder '{folder}'. {e.GetType().Name} {e.Message}");
                }
            }
        }

        [Log(Args = true)]
        protected virtual void SecurePolicyFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                // Creating a missing folder means the locked-down permissions exist even when the
                // zip did not provide the folder.
                Directory.CreateDirectory(folder);
            }

            var systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            var administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            var dirInfo = new DirectoryInfo(folder);
            var security = dirInfo.GetAccessControl();
            // true blocks inheritance from the parent, and false discards the inherited rules
            // instead of copying them as explicit ones, so only the rules added below remain.
            security.SetAccessRuleProtection(true, false);
            var accessRules = security.GetAccessRules(true, true, typeof(NTAccount));

            // Every remaining rule is removed from the in-memory descriptor; nothing changes on
            // disk until SetAccessControl.
            foreach (var accessRule in accessRules)
            {
                if (accessRule is FileSystemAccessRule existingRule)
                {
                    security.RemoveAccessRule(existingRule);
                }
            }

            // ContainerInherit and ObjectInherit pass the SYSTEM and Administrators rules on to
            // subfolders and files created later.
            security.AddAccessRule(new FileSystemAccessRule(systemSid,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            security.AddAccessRule(new FileSystemAccessRule(administratorsSid,
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            // Writes the protected two-rule access list to the folder in a single call.
            dirInfo.SetAccessControl(security);

            // apply secure permissions to any existing files
            var files = Directory.GetFiles(folder);

            foreach (var file in files)
            {
                try
                {
                    // Per-file failures are warnings rather than errors, and they do not stop the
                    // remaining files.
                    SecureExistingPolicyFile(file, systemSid, administratorsSid);
                }
                catch (Exception e)
                {
                    _logManager.WriteWarning($"unable to secure existing policy file '{file}'. {e.GetType().Name} {e.Message}");
                }
            }
        }


        [Log(Args = true)]
        protected virtual void SecureExistingPolicyFile(string file, SecurityIdentifier systemSid, SecurityIdentifier administratorsSid)
        {
            var security = File.GetAccessControl(file);
            // The same protection as on the folder: inheritance is blocked and inherited rules are
            // dropped before the explicit ones are removed.
            security.SetAccessRuleProtection(true, false);
            var accessRules = security.GetAccessRules(true, true, typeof(NTAccount));

            foreach (var accessRule in accessRules)
            {
                if (accessRule is FileSystemAccessRule existingRule)
                {
                    security.RemoveAccessRule(existingRule);
                }
            }

            // File rules take no inheritance flags because a file has no children.
            security.AddAccessRule(new FileSystemAccessRule(systemSid,
                FileSystemRights.FullControl,
                AccessControlType.Allow));

            security.AddAccessRule(new FileSystemAccessRule(administratorsSid,
                FileSystemRights.FullControl,
                AccessControlType.Allow));

            File.SetAccessControl(file, security);

            // set owner in it's own try/catch as it can be a problem on translated app shield (avhdx) VHDs and we want
            // permissions to be set regardless
            try
            {
                // https://serverfault.com/q/818771/282982
                var security2 = File.GetAccessControl(file);
                // A fresh descriptor, read after the rules were written, carries only the owner
                // change into the second SetAccessControl.
                security2.SetOwner(administratorsSid);
                File.SetAccessControl(file, security2);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning($"unable to set owner on existing policy file '{file}'. {e.GetType().Name} {e.Message}");
            }
        }
    }
}
