/*
 * Builds a classic profile archive for a save action. It rejects calls that lack the Save flag,
 * have no rules enabled, or find a save-once manifest already present. It then rebuilds staging,
 * has the filesystem and registry backups write into it, and hashes staging to skip work when
 * nothing changed against the remote manifest. Staging is packed into a 7z file, and the staging
 * root is deleted however the method exits. Callers read the outcome from the return value and
 * from ClassicArchive.Md5, which stays null when the call is rejected before staging.
 */
namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup {
    using System;
    using System.IO;
    using BrisaTec.ProfileUnity.Client.Common.Model;
    using Framework.Compression;
    using Framework.Logging;
    using Framework.Sys.Security.Cryptography;
    using Path = System.IO.Path;

    internal class ClassicArchiveBackup : IClassicArchiveBackup {
        readonly ICompressionManager _compressionManager;
        readonly IClassicArchiveFileSystemBackup _fileSystemBackup;
        readonly IClassicArchiveFileSystemIniBackup _fileSystemIniBackup;
        readonly IHashManager _hashManager;
        readonly ILogManager _logManager;
        readonly IClassicArchiveRegistryBackup _registryBackup;
        readonly IClassicArchiveRegistryIniBackup _registryIniBackup;
        /// <summary>
        /// Supplies the two switches read in Create: PortabilityDisableHashing and
        /// PortabilityForceBackup.
        /// </summary>
        readonly IPortabilitySettings _settingsManager;

        public ClassicArchiveBackup(ILogManager logManager, IClassicArchiveFileSystemBackup fileSystemBackup, IClassicArchiveFileSystemIniBackup fileSystemIniBackup, IClassicArchiveRegistryBackup registryBackup,
            IClassicArchiveRegistryIniBackup registryIniBackup, ICompressionManager compressionManager, IHashManager hashManager, IPortabilitySettings settingsManager) {
            _logManager = logManager;
            _fileSystemBackup = fileSystemBackup;
            _fileSystemIniBackup = fileSystemIniBackup;
            _registryBackup = registryBackup;
            _registryIniBackup = registryIniBackup;
            _compressionManager = compressionManager;
            _hashManager = hashManager;
            _settingsManager = settingsManager;
        }

        /// <summary>
        /// Returns true only after an archive file was written and every skip returns false, while
        /// the LzoLzop path ends in NotSupportedException instead of returning.
        /// </summary>
        [Log]
        public virtual bool Create(ClassicArchive classicArchive, ArchiveLrts remoteArchiveLrts) {
            // fail safe to not push things to the archive. if we're in save mode the code will set this value
            classicArchive.Md5 = null;

            // no action? done.
            if ( (classicArchive.Action & PortabilityActionFlag.Save) != PortabilityActionFlag.Save ) {
                // Action is tested by masking, so Save combined with other flags still passes.
                _logManager.WriteDebug("skipping archive creation, action != save");
                return false;
            }

            // all rules are disabled? done.
            if ( ! classicArchive.ApplyFileSystemRules && ! classicArchive.ApplyRegistryRules ) {
                _logManager.WriteDebug("skipping archive creation, apply rules are false");
                return false;
            }

            // backup once, dont overwrite file exists? done.
            if ( classicArchive.SaveOnce && File.Exists(Path.Combine(classicArchive.Path, "ProfileUnity.lrts")) ) {
                // The manifest name is fixed, so with SaveOnce any existing manifest in the
                // archive path blocks a new backup, whatever it contains.
                _logManager.WriteDebug("skipping ArchiveGroup creation, save once is true and archive manifest exists");
                return false;
            }

            // burn staging path
            if ( Directory.Exists(classicArchive.StagingRootPath) )
                Directory.Delete(classicArchive.StagingRootPath, recursive: true);

            // recreate staging path, one more time just to make sure...
            if ( ! Directory.Exists(classicArchive.StagingPath) )
                Directory.CreateDirectory(classicArchive.StagingPath);

            if ( ! Directory.Exists(classicArchive.StagingLzoPath) )
                Directory.CreateDirectory(classicArchive.StagingLzoPath);

            // The staging root is removed before any writer runs and again in the finally block,
            // so each call starts without old staging files. The try begins only after staging
            // exists, so cleanup also covers collaborator exceptions and the LzoLzop throw.
            try {
                if ( classicArchive.ApplyFileSystemRules ) {
                    _logManager.WriteDebug("processing filesystem");
                    _fileSystemBackup.Create(classicArchive);
                    _fileSystemIniBackup.Create(classicArchive);
                } else
                    _logManager.WriteDebug("skipping filesystem");
                // The registry INI step runs only when the registry backup returns true, whereas
                // the filesystem INI step always follows the filesystem backup.
                if ( classicArchive.ApplyRegistryRules ) {
                    _logManager.WriteDebug("processing registry");
                    if ( _registryBackup.Create(classicArchive) )
                        _registryIniBackup.Create(classicArchive);
                } else
                    _logManager.WriteDebug("skipping registry");

                // verify hash to detect changes
                if ( ! _settingsManager.PortabilityDisableHashing ) {
                    var hashDirectoryData = _hashManager.HashDirectory(classicArchive.StagingPath);
                    // A null result from HashDirectory gives an empty Md5 and makes both hash
                    // matches below fail, so the archive is rebuilt.
                    classicArchive.Md5 = hashDirectoryData == null ? "" : hashDirectoryData.Hash;
                    _logManager.WriteDebug("md5 of staging = " + classicArchive.Md5);

                    // A missing remote manifest gives a null remoteMd5, so a non-null staging hash
                    // cannot match it and no skip happens.
                    var remoteMd5 = remoteArchiveLrts == null ? null : remoteArchiveLrts.GetMd5(classicArchive.Path, classicArchive.FileName);
                    _logManager.WriteDebug("md5 of existing archive = " + remoteMd5);

                    // The skip needs all of these: matching hashes, the archive file still on
                    // disk, and PortabilityForceBackup off. Md5 keeps the computed hash even
                    // though false is returned.
                    if ( hashDirectoryData != null && hashDirectoryData.Hash == remoteMd5 && File.Exists(classicArchive.File) && ! _settingsManager.PortabilityForceBackup ) {
                        _logManager.WriteDebug("skipping archive creation, md5's are the same");
                        return false;
                    }

                    // Equal hashes with a missing archive file fall through to a rebuild, and this
                    // branch only logs.
                    if ( hashDirectoryData != null && hashDirectoryData.Hash == remoteMd5 && ! File.Exists(classicArchive.File) ) {
                        _logManager.WriteDebug("not skipping archive creation, md5's are the same, but archive is missing");
                    }
                } else {
                    _logManager.WriteInfo("skipping file hashing");
                    // With hashing off there is no comparison and the archive is always rebuilt,
                    // and Md5 gets a fixed constant rather than a computed hash.
                    classicArchive.Md5 = "00000000000000000000000000000000";
                }

                // burn existing 7z archive
                if ( File.Exists(classicArchive.File) ) {
                    // For LzoLzop the file at classicArchive.File is deleted too, even though the
                    // 7z output below goes to StagingFile.
                    _logManager.WriteDebug("deleting existing archive");
                    File.Delete(classicArchive.File);
                }

                if ( ! Directory.Exists(classicArchive.Path) ) {
                    _logManager.WriteDebug("creating archive path");
                    Directory.CreateDirectory(classicArchive.Path);
                }

                // compress files
                var compressionLevel = classicArchive.Compression == CompressionType.LzoLzop || classicArchive.Compression == CompressionType.SevenZip ? CompressionLevel.Normal : CompressionLevel.None;

                // local modification to use 7zip for lzo
                var archiveFile = classicArchive.Compression == CompressionType.LzoLzop
                    ? classicArchive.StagingFile
                    : classicArchive.File;

                // GetFiles checks only files directly in StagingPath. With none, CompressFiles
                // gets one empty entry, so an archive is still requested. Output is 7z in every
                // case: Normal level for SevenZip or LzoLzop, None for any other type.
                if ( Directory.GetFiles(classicArchive.StagingPath).Length > 0 ) {
                    _logManager.WriteDebug("creating archive");
                    _logManager.WriteDebug("   StagingPath " + classicArchive.StagingPath);
                    _logManager.WriteDebug("   archiveFile " + archiveFile);
                    _logManager.WriteDebug("   compressionLevel " + compressionLevel);
                    _compressionManager.CompressDirectory(classicArchive.StagingPath, archiveFile, OutArchiveFormat.SevenZip, compressionLevel);
                } else {
                    _logManager.WriteDebug("creating empty archive");
                    _logManager.WriteDebug("   archiveFile " + archiveFile);
                    _logManager.WriteDebug("   compressionLevel " + compressionLevel);
                    _compressionManager.CompressFiles(archiveFile, OutArchiveFormat.SevenZip, compressionLevel, "");
                }

                // LzoLzop reaches this throw after the 7z step, so callers get
                // NotSupportedException rather than a result, and the finally block still removes
                // the staging root.
                if ( classicArchive.Compression == CompressionType.LzoLzop ) {
                    _logManager.WriteDebug("creating lzop archive");
                    _logManager.WriteDebug("   archiveFile " + archiveFile);
                    _logManager.WriteDebug("   File " + classicArchive.File);
                    throw new NotSupportedException("as of 2022.01.21, lzop based compression is no longer supported");
                }
                return true;
            } finally {
                // burn staging path
                if ( Directory.Exists(classicArchive.StagingRootPath) )
                    Directory.Delete(classicArchive.StagingRootPath, recursive: true);
            }
        }
    }
}
