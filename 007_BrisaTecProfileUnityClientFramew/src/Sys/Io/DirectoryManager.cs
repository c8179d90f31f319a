using System;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys.Io
{
    public class DirectoryManager : IDirectoryManager
    {
        private readonly ILogManager _logManager;

        public DirectoryManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        public string GetCurrentDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        public bool Exists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>A missing folder is no error.</summary>
        [Log(Args = true)]
        public virtual void Delete(string path, bool recursive)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
        }

        /// <summary>Adds an allow rule with the rights for each user (account names) to the folder.</summary>
        [Log(Args = true)]
        public virtual void SetDirectorySecurity(string path, FileSystemRights fileSystemRights, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, params string[] users)
        {
            var directoryInfo = new DirectoryInfo(path);
            var security = directoryInfo.GetAccessControl();
            // With no users, the unchanged rules are written back. A rule for a user who already
            // has an allow rule is merged into it.
            foreach (var user in users)
                security.AddAccessRule(new FileSystemAccessRule(user, fileSystemRights, inheritanceFlags, propagationFlags, AccessControlType.Allow));
            directoryInfo.SetAccessControl(security);
        }

        /// <summary>Deletes the files directly in the folder; sub folders stay.</summary>
        [Log(Args = true)]
        public virtual void DeleteFiles(string path)
        {
            foreach (var file in Directory.GetFiles(path))
            {
                // Read-only files would make File.Delete fail, so their attributes are reset
                // first.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
        }

        /// <summary>Empties the folder (files and sub folders) and keeps the folder itself.</summary>
        [Log(Args = true)]
        public virtual void Purge(string path)
        {
            if (!Directory.Exists(path))
                return;
            DeleteFiles(path);
            // Top-level files go first, then the subfolders. A failure throws and leaves whatever
            // was not yet deleted.
            DeleteSubFolders(path);
        }

        /// <summary>Up to times attempts sleepMs apart; the last failure is logged, not thrown.</summary>
        [Log(Args = true)]
        public virtual void TryDeleteFiles(string path, int sleepMs, int times)
        {
            // With times at 0 or less, nothing is attempted and only the warning is logged. A
            // sleep also follows the last failed attempt.
            for (var i = 0; i < times; i++)
            {
                try
                {
                    DeleteFiles(path);
                    return;
                }
                catch (Exception ex)
                {
                    _logManager.WriteDebug("delete of files in " + path + " failed (" + ex.Message + "), try " + (i + 1) + " of " + times);
                    Thread.Sleep(sleepMs);
                }
            }
            _logManager.WriteWarning("could not delete the files in " + path);
        }

        [Log(Args = true)]
        public virtual void DeleteSubFolders(string path)
        {
            foreach (var subFolder in Directory.GetDirectories(path))
            {
                // Recursive Directory.Delete fails on read-only files, so every nested file is
                // reset first. Folder attributes are left as they are.
                foreach (var file in Directory.GetFiles(subFolder, "*", SearchOption.AllDirectories))
                    File.SetAttributes(file, FileAttributes.Normal);
                Directory.Delete(subFolder, true);
            }
        }

        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        /// <summary>\\server\share paths (and \\?\UNC\...).</summary>
        public bool IsUnc(string path)
        {
            // \\?\ local paths such as \\?\C:\ are not UNC, but \\?\UNC\ paths are.
            return !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase) || (path.StartsWith(@"\\") && !path.StartsWith(@"\\?\")));
        }

        /// <summary>True when the path's drive letter is a mapped network drive.</summary>
        public bool IsNetworkDrive(string path)
        {
            // Only "X:"-style paths are checked. Relative and UNC paths give false.
            if (string.IsNullOrEmpty(path) || IsUnc(path) || path.Length < 2 || path[1] != ':')
                return false;
            return new DriveInfo(path.Substring(0, 1)).DriveType == DriveType.Network;
        }
    }
}
