/*
 * Restores one classic archive into the current profile. Restore first passes several gates: the
 * Restore action flag, an existing archive file or alternative, at least one apply flag, no
 * restore-once marker, and different MD5 values unless hashing is turned off or a restore is
 * forced. It then decompresses the archive into a freshly cleared staging folder. Registry INI
 * deletions run before the .reg import, and file system INI deletions run before .7z extraction,
 * so old data is removed before new data is written. The staging root is deleted in a finally
 * block in every case, while exceptions still reach the caller.
 */
using System;
using System.Globalization;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore
{
	internal class ClassicArchiveRestore : IClassicArchiveRestore
	{
		private readonly IClassicArchiveLrtsSerializer _classicArchiveLrtsSerializer;
		private readonly IClassicArchiveTranslator _classicArchiveTranslator;
		private readonly ICompressionManager _compressionManager;
		private readonly IClassicArchiveFileSystemIniRestore _fileSystemIniRestore;
		private readonly IClassicArchiveFileSystemRestore _fileSystemRestore;
		private readonly ILogManager _logManager;
		private readonly IClassicArchiveRegistryIniRestore _registryIniRestore;
		private readonly IClassicArchiveRegistryRestore _registryRestore;
		private readonly IPortabilitySettings _settingsManager;

		public ClassicArchiveRestore(ILogManager logManager, IClassicArchiveFileSystemRestore fileSystemRestore,
			IClassicArchiveFileSystemIniRestore fileSystemIniRestore, IClassicArchiveRegistryRestore registryRestore,
			IClassicArchiveRegistryIniRestore registryIniRestore, ICompressionManager compressionManager,
			IClassicArchiveLrtsSerializer classicArchiveLrtsSerializer, IPortabilitySettings settingsManager,
			IClassicArchiveTranslator classicArchiveTranslator)
		{
			_logManager = logManager;
			_fileSystemRestore = fileSystemRestore;
			_fileSystemIniRestore = fileSystemIniRestore;
			_registryRestore = registryRestore;
			_registryIniRestore = registryIniRestore;
			_compressionManager = compressionManager;
			_classicArchiveLrtsSerializer = classicArchiveLrtsSerializer;
			_settingsManager = settingsManager;
			_classicArchiveTranslator = classicArchiveTranslator;
		}

		[LogAttribute]
		public virtual void Restore(ClassicArchive classicArchive, ArchiveLrts userProfileArchiveLrts)
		{
			// make sure this archive is supposed to be restored
			if ((classicArchive.Action & PortabilityActionFlag.Restore) != PortabilityActionFlag.Restore)
			{
				_logManager.WriteDebug("skipping archive restoration, action != restore");
				return;
			}

			if (!File.Exists(classicArchive.File))
			{
				// Every existing alternative is applied in turn, so when several exist,
				// classicArchive ends up pointing at the last one found.
				var found = false;

				foreach (var f in _classicArchiveTranslator.AlternativeFiles(classicArchive.File))
				{
					if (File.Exists(f))
					{
						found = true;
						_classicArchiveTranslator.ChangeFileData(classicArchive, f);
					}
				}

				if (!found)
				{
					_logManager.WriteInfo("skipping archive restoration, file missing");
					return;
				}
			}

			// is there anything we need to do?
			if (!classicArchive.ApplyFileSystemRules && !classicArchive.ApplyRegistryRules)
			{
				_logManager.WriteDebug("skipping archive restoration, apply rules are false");
				return;
			}

			// if restore once, then bail gracefully if the restore marker exists
			if (classicArchive.RestoreOnce && File.Exists(classicArchive.RestoreMarkerFile))
			{
				_logManager.WriteDebug("skipping archive restoration, restore once is true and restore marker exists");
				return;
			}

			// Compares the MD5 recorded in the user profile's LRTS data with the one in
			// ProfileUnity.lrts beside the archive on the share.
			if (!_settingsManager.PortabilityDisableHashing)
			{
				// compare the md5 inside the user profile and the file in the profile share, and bail gracefully
				// if they they are the same
				var userProfileArchiveMd5 = userProfileArchiveLrts?.GetMd5(classicArchive.Path, classicArchive.FileName);

				_logManager.WriteDebug("md5 in user profile = " + userProfileArchiveMd5);

				var profileShareArchiveLrts =
					_classicArchiveLrtsSerializer.Deserialize(Path.Combine(classicArchive.Path, "ProfileUnity.lrts"));

				var profileShareArchiveMd5 = profileShareArchiveLrts?.GetMd5(classicArchive.Path, classicArchive.FileName);

				_logManager.WriteDebug("md5 of existing archive = " + profileShareArchiveMd5);

				// The restore is skipped only when both hashes are known and equal and a forced
				// restore is off. A missing hash on either side, such as a first restore with no
				// user profile data, lets the restore go ahead.
				if (userProfileArchiveMd5 == profileShareArchiveMd5
					&& userProfileArchiveMd5 != null
					&& profileShareArchiveMd5 != null
					&& !_settingsManager.PortabilityForceRestore
				)
				{
					_logManager.WriteDebug("skipping archive restoration, md5's are the same");
					return;
				}
			}
			else
			{
				_logManager.WriteInfo("skipping file hashing");
			}

			//
			// create our staging directory
			// cleaning it up first
			//
			try
			{
				// Deleting the staging root first keeps files from an earlier run out of the
				// restore steps below, which scan the whole staging folder.
				if (Directory.Exists(classicArchive.StagingRootPath))
				{
					Directory.Delete(classicArchive.StagingRootPath, true);
				}

				Directory.CreateDirectory(classicArchive.StagingPath);

				Directory.CreateDirectory(classicArchive.StagingLzoPath);

				// A .lzo archive is logged and then rejected with NotSupportedException. The
				// finally block still clears the staging folder, and the exception reaches the
				// caller.
				var archiveFile = classicArchive.File.EndsWith(".lzo")
					? Path.Combine(classicArchive.StagingLzoPath, classicArchive.FileName)
					: classicArchive.File;

				if (classicArchive.File.EndsWith(".lzo"))
				{
					_logManager.WriteDebug("restoring lzop archive");
					_logManager.WriteDebug("   File " + classicArchive.File);
					_logManager.WriteDebug("   StagingLzoPath " + classicArchive.StagingLzoPath);
					_logManager.WriteDebug("   archiveFile " + archiveFile);

					throw new NotSupportedException("as of 2022.01.21, lzop based decompression is no longer supported");
				}
				else
				{
					_logManager.WriteDebug("restoring archive");
					_logManager.WriteDebug("   archiveFile " + archiveFile);
					_logManager.WriteDebug("   StagingPath " + classicArchive.StagingPath);
					_compressionManager.DecompressAllFiles(archiveFile, classicArchive.StagingPath);
				}

				// The INI deletions run before the .reg import, so removed keys are cleared before
				// new values are written.
				if (classicArchive.ApplyRegistryRules)
				{
					_logManager.WriteDebug("processing registry");
					_registryIniRestore.Restore(classicArchive.StagingPath);
					_registryRestore.Restore(classicArchive.StagingPath);
				}
				else
				{
					_logManager.WriteDebug("skipping registry");
				}

				if (classicArchive.ApplyFileSystemRules)
				{
					_logManager.WriteDebug("processing filesystem");

					// Files follow the same order: delete patterns are applied first, then the
					// archives are extracted.
					_fileSystemIniRestore.Restore(classicArchive.StagingPath);
					_fileSystemRestore.Restore(classicArchive.StagingPath);
				}
				else
				{
					_logManager.WriteDebug("skipping filesystem");
				}

				// The marker is written only after both phases finish without an exception, so a
				// failed restore is tried again next time even when RestoreOnce is set.
				if (classicArchive.RestoreOnce)
				{
					_logManager.WriteDebug("writing restore marker");
					File.WriteAllText(classicArchive.RestoreMarkerFile, "restored " + DateTime.Now.ToString(CultureInfo.InvariantCulture));
				}
			}
			finally
			{
				if (Directory.Exists(classicArchive.StagingRootPath))
				{
					Directory.Delete(classicArchive.StagingRootPath, true);
				}
			}
		}
	}
}
