using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Common.Module
{
    /// <summary>
    /// The FlexApp temp folder holds child disks (W) and mount points (M) of earlier sessions.
    /// Child disks are dropped whole; mount points only when empty, since a mounted disk's files
    /// show through a non-empty one.
    /// </summary>
    public class FlexAppDirManager : IFlexAppDirManager
    {
        private readonly IAppPaths _appPaths;
        private readonly ILogManager _logManager;

        public FlexAppDirManager(IAppPaths appPaths, ILogManager logManager)
        {
            _appPaths = appPaths;
            _logManager = logManager;
        }

        [Log]
        public virtual void CleanupOld()
        {
            var folder = _appPaths.FlexAppDiaTempChildVhdFolder;
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (var entry in Directory.GetFileSystemEntries(folder))
            {
                try
                {
                    if (Directory.Exists(entry))
                    {
                        Directory.Delete(entry, true);
                    }
                    else
                    {
                        File.Delete(entry);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"unable to delete '{entry}'.  {ex.GetType().Name} {ex.Message}");
                }
            }
        }

        [Log]
        public virtual void CleanupMount()
        {
            var folder = _appPaths.FlexAppDiaTempVhdMount;
            if (!Directory.Exists(folder))
            {
                return;
            }
            // Deepest first, so a folder whose subfolders were all empty is empty by its turn.
            foreach (var dir in Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).OrderByDescending(x => x.Length))
            {
                try
                {
                    if (!Directory.EnumerateFileSystemEntries(dir).Any())
                    {
                        Directory.Delete(dir);
                    }
                }
                catch (Exception ex)
                {
                    _logManager.WriteWarning($"unable to delete '{dir}'.  {ex.GetType().Name} {ex.Message}");
                }
            }
        }

        [Log]
        public virtual void CleanupAll()
        {
            CleanupOld();
            CleanupMount();
        }

        /// <summary>
        /// Users get modify rights on the FlexApp temp folder, inherited by what is created below
        /// it, so user sessions can create their own mount points and child disks.
        /// </summary>
        [Log]
        public virtual void SetPermissions()
        {
            var folder = _appPaths.FlexAppDiaTemp;
            var security = Directory.GetAccessControl(folder);
            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            Directory.SetAccessControl(folder, security);
        }
    }
}
