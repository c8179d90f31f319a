/*
 * Creates the configured destination directory if needed and grants three accounts, looked up from
 * fixed SIDs, full control over it. The grant goes through Framework.Common.Retry.Action with the
 * arguments 10 and 1000. The destination path is read from IConfigurationManager only once, in the
 * constructor.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using System;
using System.IO;
using System.Security.AccessControl;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal class ProgramFilesTempDir : IProgramFilesTempDir
    {
        private readonly BrisaTec.ProfileUnity.Client.Framework.Sys.Info.IComputerInfo _computerInfo;
        private readonly string _destination;
        private readonly BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager _logManager;

        public ProgramFilesTempDir(IConfigurationManager configurationManager,
                                   BrisaTec.ProfileUnity.Client.Framework.Sys.Info.IComputerInfo computerInfo,
                                   BrisaTec.ProfileUnity.Client.Framework.Logging.ILogManager logManager)
        {
            _logManager = logManager;
            _computerInfo = computerInfo;
            _destination = configurationManager.DestinationPathCalculated;
        }

        [Log]
        public virtual void Run()
        {
            var path = _destination;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            Framework.Common.Retry.Action(_logManager, 10, 1000, true, () =>
            {
                // Account names are resolved inside the retried action, so a failed lookup is
                // retried together with the ACL write.
                var users = new[]
                {
                    _computerInfo.AccountName("S-1-5-32-544"),
                    _computerInfo.AccountName("S-1-5-18"),
                    _computerInfo.AccountName("S-1-5-11")
                };
                // ContainerInherit and ObjectInherit combined with NoPropagateInherit make the
                // rules apply to the directory and its direct children, but not to deeper
                // descendants.
                SetDirectorySecurity(path, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, users);
            });
        }

        private static void SetDirectorySecurity(string path, FileSystemRights fileSystemRights, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, params string[] users)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            // Rules are added to the existing ACL rather than replacing it, and the ACL is written
            // back once after every user's rule has been added. A path that has vanished returns
            // silently with no change.
            var dirInfo = Directory.GetAccessControl(path);
            foreach (var user in users)
            {
                var rightFullControl = new FileSystemAccessRule(user, fileSystemRights, inheritanceFlags, propagationFlags, AccessControlType.Allow);
                dirInfo.AddAccessRule(rightFullControl);
            }
            Directory.SetAccessControl(path, dirInfo);
        }
    }
}
