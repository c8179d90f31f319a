/*
 * Picks between two manifest storage forms, split and single, behind one interface. Every
 * existence check and load asks the split manager first and falls back to the single manager, so a
 * split manifest wins when both exist, and loads return null when neither has one. Saves go
 * through the split manager only, so a manifest read from single form is written back in split
 * form. The logon location, the logoff location and an explicit path list all follow the same
 * pattern.
 */
#region Imports

using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Module.Portability.V3.Model;

#endregion

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V3.FileManager
{
    internal class ArchiveManifestManager : IArchiveManifestManager
    {
        private readonly IArchiveManifestSingleManager _archiveManifestSingleManager;
        private readonly IArchiveManifestSplitManager _archiveManifestSplitManager;

        public ArchiveManifestManager(IArchiveManifestSingleManager archiveManifestSingleManager,
            IArchiveManifestSplitManager archiveManifestSplitManager)
        {
            _archiveManifestSingleManager = archiveManifestSingleManager;
            _archiveManifestSplitManager = archiveManifestSplitManager;
        }

        [Log]
        public virtual ArchiveManifest LoadFromUserProfileLogoff()
        {
            if (_archiveManifestSplitManager.ExistsInUserProfileLogoff())
            {
                return _archiveManifestSplitManager.LoadFromUserProfileLogoff();
            }
            if (_archiveManifestSingleManager.ExistsInUserProfileLogoff())
            {
                return _archiveManifestSingleManager.LoadFromUserProfileLogoff();
            }
            // Null is the no-manifest result; callers have to check for it before use.
            return null;
        }

        [Log]
        public virtual ArchiveManifest LoadFromUserProfileLogon()
        {
            if (_archiveManifestSplitManager.ExistsInUserProfileLogon())
            {
                return _archiveManifestSplitManager.LoadFromUserProfileLogon();
            }
            if (_archiveManifestSingleManager.ExistsInUserProfileLogon())
            {
                return _archiveManifestSingleManager.LoadFromUserProfileLogon();
            }
            return null;
        }

        [Log]
        public virtual bool Exists(IEnumerable<string> paths)
        {
            // The list is built once so that a lazily evaluated sequence is not enumerated again
            // by each manager; an existing List is reused without copying.
            var path_list = paths as List<string> ?? paths.ToList();
            return _archiveManifestSplitManager.Exists(path_list) || _archiveManifestSingleManager.Exists(path_list);
        }

        [Log]
        public virtual bool ExistsInUserProfileLogoff()
        {
            // Short-circuit: the single manager is not asked when the split one already reports a
            // manifest.
            return _archiveManifestSplitManager.ExistsInUserProfileLogoff() ||
                   _archiveManifestSingleManager.ExistsInUserProfileLogoff();
        }

        [Log]
        public virtual bool ExistsInUserProfileLogon()
        {
            return _archiveManifestSplitManager.ExistsInUserProfileLogon() ||
                   _archiveManifestSingleManager.ExistsInUserProfileLogon();
        }

        [Log]
        public virtual ArchiveManifest Load(IEnumerable<string> paths)
        {
            // Same single materialisation as in Exists, shared by the check and the load that
            // follows it.
            var path_list = paths as List<string> ?? paths.ToList();
            if (_archiveManifestSplitManager.Exists(path_list))
            {
                return _archiveManifestSplitManager.Load(path_list);
            }
            if (_archiveManifestSingleManager.Exists(path_list))
            {
                return _archiveManifestSingleManager.Load(path_list);
            }
            return null;
        }

        [Log]
        public virtual void SaveToUserProfileLogff(ArchiveManifest archiveManifest)
        {
            // No single-form save exists in this class, whichever form the manifest was loaded
            // from.
            _archiveManifestSplitManager.SaveToUserProfileLogff(archiveManifest);
        }

        [Log]
        public virtual void SaveToUserProfileLogon(ArchiveManifest archiveManifest)
        {
            _archiveManifestSplitManager.SaveToUserProfileLogon(archiveManifest);
        }

        [Log]
        public virtual void Save(ArchiveManifest archiveManifest)
        {
            _archiveManifestSplitManager.Save(archiveManifest);
        }
    }
}
