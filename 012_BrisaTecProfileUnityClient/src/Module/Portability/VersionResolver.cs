/*
 * Finds which portability archive formats (V2, V3, both or none) exist for a configuration by
 * listing the files in its save paths and sorting them by file name. GetArchiveFilesVersion checks
 * the primary save paths from the configuration's portability settings first. Only when nothing is
 * found there does it ask the secondary path service for other locations and check those. When
 * legacy format support is off, it skips all file system access and reports V3. The result is a
 * flags value, so callers test each bit.
 */
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud;
using System;
using System.Collections.Generic;
using System.Linq;
using LogAttribute = BrisaTec.ProfileUnity.Client.Framework.Logging.LogAttribute;

namespace BrisaTec.ProfileUnity.Client.Module.Portability
{
    class VersionResolver : IVersionResolver
    {
        /// <summary>
        /// All directory listing and file name extraction go through this archive storage rather
        /// than System.IO.
        /// </summary>
        private readonly ICloudFileSystemReadWrite _archiveFileSystem;
        private readonly ILogManager _logManager;
        private readonly ISecondaryPath _secondaryPath;
        private readonly IPortabilitySettings _portabilitySettings;

        public VersionResolver(ILogManager logManager, ICloudFileSystemReadWrite archiveFileSystem, ISecondaryPath secondaryPath, IPortabilitySettings portabilitySettings)
        {
            _logManager = logManager;

            _archiveFileSystem = archiveFileSystem;
            _secondaryPath = secondaryPath;
            _portabilitySettings = portabilitySettings;
        }

        // ===========================================================================
        // ======================== MAIN FUNCTIONS ===================================
        // ===========================================================================

        [Log]
        public virtual PortabilityFileVersion GetArchiveFilesVersion(Configuration configuration)
        {
            // With legacy support off, no directory is listed and V2 is never reported, even when
            // V2 archives are present.
            if (!_portabilitySettings.PortabilitySupportLegacyFormat)
            {
                _logManager.WriteDebug("PortabilitySupportLegacyFormat == false, will assume file version is v3 w/o testing");
                
                return PortabilityFileVersion.V3;
            }

            var savePaths = GetSavePaths(configuration);

            var result = GetArchiveFilesVersion(savePaths);
            
            _logManager.WriteDebug($"primary result : {result}");
            
            // Secondary paths are consulted only when the primary result is None; a single V2 or
            // V3 file in a primary path ends the search there.
            if (result == PortabilityFileVersion.None)
            {
                _logManager.WriteDebug("did not find file versions in primary paths, checking secondary");

                var secondaryPaths = new List<string>();
                
                // Each primary path may yield several secondary paths; null and empty results are
                // skipped.
                foreach (var path in savePaths)
                {
                    var results = _secondaryPath.Get(path);

                    if (results != null && results.Count > 0)
                        secondaryPaths.AddRange(results);
                }

                secondaryPaths = secondaryPaths.Distinct().OrderBy(x => x).ToList();
                
                result = GetArchiveFilesVersion(secondaryPaths);

                _logManager.WriteDebug($"secondary result : {result}");
            }

            _logManager.WriteDebug($"final result : {result}");

            return result;
        }

        // ===========================================================================
        // ======================== HELPERS ==========================================
        // ===========================================================================

        [Log]
        protected virtual PortabilityFileVersion GetArchiveFilesVersion(List<string> savePaths)
        {
            _logManager.WriteDebug("savePaths");
            foreach (var path in savePaths)
            {
                _logManager.WriteDebug("   " + path);
            }

            _logManager.WriteDebug("files");
            var files = GetSavePathFiles(savePaths);

            foreach (var file in files)
            {
                _logManager.WriteDebug("   " + file);
            }
            SortArchiveFilesByVersion(files, out var v2ArchiveFiles, out var v3ArchiveFiles);

            _logManager.WriteDebug("v2ArchiveFiles");
            foreach (var archiveFile in v2ArchiveFiles)
            {
                _logManager.WriteDebug("   " + archiveFile);
            }

            _logManager.WriteDebug("v3ArchiveFiles");
            foreach (var archiveFile in v3ArchiveFiles)
            {
                _logManager.WriteDebug("   " + archiveFile);
            }

            var result = PortabilityFileVersion.None;

            if (v2ArchiveFiles.Count > 0) result |= PortabilityFileVersion.V2;
            if (v3ArchiveFiles.Count > 0) result |= PortabilityFileVersion.V3;

            _logManager.WriteDebug("result " + result.ToString());

            return result;
        }

        /// <summary>
        /// A null configuration or null PortabilitySettings gives an empty list. Paths are
        /// lowercased before Distinct, so entries that differ only in case collapse into one.
        /// </summary>
        public static List<string> GetSavePaths(Configuration configuration)
        {
            var savePaths = new List<string>();

            if (configuration == null)
            {
                return savePaths;
            }
            
            if (configuration.PortabilitySettings == null)
            {
                return savePaths;
            }

            savePaths = configuration
                .PortabilitySettings
                .Where(x => x.SavePath != null)
                .Select(x => x.SavePath.ToLowerInvariant())
                .Distinct()
                .ToList();

            return savePaths;
        }

        public List<string> GetSavePathFiles(List<string> savePaths)
        {
            var files = new List<string>();
            
            if (savePaths == null)
            {
                return files;
            }
            
            foreach (var savePath in savePaths)
            {
                // Missing directories are skipped without error, and only top-level files are
                // listed; subfolders are not searched.
                if (_archiveFileSystem.Directory.Exists(savePath))
                {
                    var startingPoints = _archiveFileSystem.Directory.GetFiles(savePath, "*", System.IO.SearchOption.TopDirectoryOnly);
                        
                    if (startingPoints != null && startingPoints.Length > 0)
                        files.AddRange(startingPoints);
                }
            }

            // Lowercasing here makes the suffix tests in SortArchiveFilesByVersion effectively
            // case-insensitive for these paths.
            files = files.Select(x => x.ToLowerInvariant()).Distinct().ToList();
            
            return files;
        }
        
        public void SortArchiveFilesByVersion(List<string> files, out List<string> v2ArchiveFiles, out List<string> v3ArchiveFiles)
        {
            v2ArchiveFiles = new List<string>();
            v3ArchiveFiles = new List<string>();
            
            if (files == null)
            {
                return;
            }
            
            var fileNames = files.Select(
                x => new { File = x, FileName = _archiveFileSystem.Path.GetFileName(x) }).ToList();
                
            // && binds tighter than ||, so V2 is a name ending .7z with exactly one dot, such as
            // a.7z, or any name ending .7z.lzo.
            v2ArchiveFiles = fileNames
                .Where(x => 
                    x.FileName.EndsWith(".7z") 
                    && x.FileName.Count(c => c == '.') == 1
                    || x.FileName.EndsWith(".7z.lzo")
                )
                .Select(x => x.File)
                .ToList();

                
            // V3 is any .7z name with more than one dot, such as a.b.7z, with .lbr.7z and .reg.7z
            // matched by the second group, or any name ending .lou, .lbr or .reg. No name matches
            // both lists, and a name such as a.txt matches neither.
            v3ArchiveFiles = fileNames
                .Where(x =>                     
                    x.FileName.EndsWith(".7z") 
                    && x.FileName.Count(c => c == '.') > 1 
                    && !( x.FileName.EndsWith(".lbr.7z")
                          || x.FileName.EndsWith(".reg.7z")
                    )
                    ||
                    ( x.FileName.EndsWith(".lou")
                      || x.FileName.EndsWith(".lbr")
                      || x.FileName.EndsWith(".reg")
                      || x.FileName.EndsWith(".lbr.lou")
                      || x.FileName.EndsWith(".reg.lou")
                      || x.FileName.EndsWith(".lbr.7z")
                      || x.FileName.EndsWith(".reg.7z")
                    )
                )
                .Select(x => x.File)
                .ToList();
        }
    }
}
