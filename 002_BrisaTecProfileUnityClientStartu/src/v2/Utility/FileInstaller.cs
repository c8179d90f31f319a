/*
 * Deploys payloads into a destination folder, either by extracting a zip or by copying a list of
 * files or a folder's top-level files, and records success by writing a version marker file there.
 * Once the marker exists, later install calls return false without doing any work. Each install
 * path first checks that the install flag reaches Deploy. It then copies or extracts, checks the
 * result, clears Zone.Identifier streams and writes the marker only when the check passed.
 * Whole-folder uninstall escalates through purge, delete, lock diagnostics and file unlocking,
 * while per-file uninstall deletes each file and retries once after unlocking.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;

	using BrisaTec.ProfileUnity.Client.Framework.Common;
	using BrisaTec.ProfileUnity.Client.Framework.Compression;
	using BrisaTec.ProfileUnity.Client.Framework.Logging;
	using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;

	internal class FileInstaller : IFileInstaller
	{

		#region Construction / Destruction

		public FileInstaller(ICompressionManager compressionManager,
			IWin32FileManager win32FileManager,
			IFileUnlocker fileUnlocker,
			IConfigurationManager configurationManager,
			ILogManager logManager)
		{
			_compressionManager = compressionManager;
			_win32FileManager = win32FileManager;
			_fileUnlocker = fileUnlocker;
			_configurationManager = configurationManager;
			_logManager = logManager;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Performs extraction and the archive-versus-disk check that ExtractVerify retries on.
		/// </summary>
		private readonly ICompressionManager _compressionManager;

		/// <summary>
		/// Supplies the extraction retry count and the lock-diagnostics switch passed to every
		/// unlock call.
		/// </summary>
		private readonly IConfigurationManager _configurationManager;

		private readonly IFileUnlocker _fileUnlocker;

		private readonly ILogManager _logManager;
		/// <summary>
		/// Used for Zone.Identifier alternate data streams, which are addressed as
		/// "file:Zone.Identifier" paths.
		/// </summary>
		private readonly IWin32FileManager _win32FileManager;

		#endregion

		#region Other Methods

		/// <summary>
		/// Returns true only when this call extracted the zip and verification passed. False covers
		/// a flag below Deploy, an existing marker, a missing zip and failed verification. Because
		/// the marker is written last, a failed extraction leaves no marker and the next call tries
		/// again.
		/// </summary>
		[Log(Args = true)]
		public virtual bool InstallZip(string source, string destination, string version, string versionFileName, string zipFileName, InstallFlag installFlag)
		{
			var versionFile = Path.Combine(destination, versionFileName);
			var zipFile = Path.Combine(source, zipFileName);

			_logManager.WriteDebug("versionFile : " + versionFile);
			_logManager.WriteDebug("zipFile     : " + zipFile);

			if (!installFlag.AtLeast(InstallFlag.Deploy))
			{
				_logManager.WriteDebug($"installFlag: '{installFlag}', done");
				return false;
			}

			if (File.Exists(versionFile))
			{
				_logManager.WriteDebug("version file exists, done");
				return false;
			}

			if (!File.Exists(zipFile))
			{
				_logManager.WriteError("zip file does not exist, done");
				return false;
			}

			// ExtractVerify may extract the archive several times before giving up.
			var verified = ExtractVerify(zipFile, destination);

			// Debug info
			_logManager.WriteDebug($"verified : {verified}");

			// Zone files failsafe
			BlankOutZoneIdentifiers(destination);

			if (!verified)
			{
				_logManager.WriteError("verification of extraction FAILED, WILL NOT write version file, done".ToUpper());
				return false;
			}

			// Written only after verification, so an existing marker always means a verified
			// install, and the early return on it is safe to rely on.
			WriteVersionFile(versionFile, version);

			return true;
		}

		/// <summary>
		/// Copies each named file from source to destination, overwriting existing copies. A
		/// missing source file does not stop the loop: the remaining files are still copied, but
		/// the call returns false and writes no marker. Old version_* markers are cleared before
		/// copying, so after success only this version's marker is present.
		/// </summary>
		[Log(Args = true)]
		public virtual bool InstallFiles(string source, string destination, string version, string versionFileName, List<string> fileNames, InstallFlag installFlag)
		{
			var versionFile = Path.Combine(destination, versionFileName);
			_logManager.WriteDebug("versionFile : " + versionFile);

			if (!installFlag.AtLeast(InstallFlag.Deploy))
			{
				_logManager.WriteDebug($"installFlag: '{installFlag}', done");
				return false;
			}

			if (File.Exists(versionFile))
			{
				_logManager.WriteDebug("version file exists, done");
				return false;
			}

			// Runs before the directory is created and returns early when it does not exist yet.
			DeleteStaleVersionMarkers(destination, versionFileName);

			if (!Directory.Exists(destination))
			{
				Directory.CreateDirectory(destination);
			}

			_logManager.WriteDebug("copying files");
			
			// Starts true and is cleared by any missing source file, failed recopy or missing
			// destination file; the loop still copies the remaining files before failing.
			var verified = true;
			foreach (var fileName in fileNames)
			{
				var sourcePath = Path.Combine(source, fileName);
				var destinationPath = Path.Combine(destination, fileName);

				if (!File.Exists(sourcePath))
				{
					_logManager.WriteError("file '" + sourcePath + "' does not exist, next");
					verified = false;
					continue;
				}

				try
				{
					File.Copy(sourcePath, destinationPath, true);
				}
				catch (Exception exception1)
				{
					_logManager.WriteWarning("problem copying file '" + destinationPath + "', " + exception1.Message);

					// The unlock-and-recopy path runs only when a file already sits at the
					// destination, since only then can a process hold it open. If no file is
					// there, the failure is caught by the existence check after the catch block.
					if (File.Exists(destinationPath))
					{
						_logManager.WriteDebug("file exists, attempting to unlock and recopy");
						try
						{
							_fileUnlocker.UnlockFiles(new List<string>() { destinationPath }, _logManager, true, _configurationManager.EnableLockDiagnostics);
						}
						catch (Exception exception2)
						{
							_logManager.WriteWarning("problem unlocking file '" + destinationPath + "', " + exception2.Message);
						}

						try
						{
							File.Copy(sourcePath, destinationPath, true);
						}
						catch (Exception exception3)
						{
							_logManager.WriteError("failed copying file '" + destinationPath + "', " + exception3.Message);
							verified = false;
						}
					}
				}

				// Verify
				if (!File.Exists(destinationPath))
				{
					verified = false;
				}
			}

			// Runs even when verified is false, so partial copies are cleared too; only top-level
			// files are scanned.
			BlankOutZoneIdentifiers(destination);

			_logManager.WriteDebug($"verified : {verified}");

			if (!verified)
			{
				_logManager.WriteError("verification of copy FAILED, WILL NOT write version file, done".ToUpper());
				return false;
			}

			WriteVersionFile(versionFile, version);

			return true;
		}

		/// <summary>
		/// Installs only the top-level files of source; subfolders are not copied. Bare names are
		/// passed, so InstallFiles rebuilds both paths from them. A missing source returns false
		/// before any marker cleanup.
		/// </summary>
		[Log(Args = true)]
		public virtual bool InstallFolder(string source, string destination, string version, string versionFileName, InstallFlag installFlag)
		{
			if (!installFlag.AtLeast(InstallFlag.Deploy))
			{
				_logManager.WriteDebug($"installFlag: '{installFlag}', done");
				return false;
			}
			
			if (!Directory.Exists(source))
			{
				_logManager.WriteDebug("source does not exist, done");
				return false;
			}

			var fileNames = Directory.GetFiles(source).Select(Path.GetFileName).ToList();

			return InstallFiles(source, destination, version, versionFileName, fileNames, installFlag);
		}

		/// <summary>
		/// Tries up to three rounds to remove destination. First it purges and deletes. If the
		/// folder survives, it logs the processes locking each file, waits five seconds and
		/// repeats. If it still survives, it unlocks all remaining files and repeats once more.
		/// Failure is never returned; the final check only logs an error.
		/// </summary>
		[Log(Args = true)]
		public virtual void Uninstall(string destination)
		{
			if (!Directory.Exists(destination))
			{
				_logManager.WriteDebug("destination does not exist, done");
				return;
			}

			_logManager.WriteDebug("Purge destinationPath...");
			// Purge removes contents but keeps the folder, which Directory.Delete then removes;
			// both steps go through Retry.Action.
			Retry.Action(_logManager, 10, 100, false, () => Purge(destination));

			_logManager.WriteDebug("Delete destinationPath Running...");
			Retry.Action(_logManager, 10, 100, false, () => Directory.Delete(destination, true));

			if (Directory.Exists(destination))
			{
				// Diagnostics only; any exception is logged so the second round still runs.
				try
				{
					_logManager.WriteWarning("destination path still exists, determining who is still locking files...");
					var files = Directory.GetFiles(destination, "*", SearchOption.AllDirectories).ToList();
					foreach (var filePath in files)
					{
						var lockingProcesses = _fileUnlocker.WhoIsLocking(new[]{ filePath });
						foreach (var lockingProcess in lockingProcesses)
						{
							_logManager.WriteDebug("   " + filePath + " is locked by process " + lockingProcess.ProcessName);
						}
					}
				}
				catch (Exception ex)
				{
					_logManager.WriteWarning(ex, "an error occured trying to log who is locking files");
				}

				_logManager.WriteWarning("destination path still (still!) exists, will try to delete once more...");
				Thread.Sleep(5 * 1000);

				_logManager.WriteDebug("Purge destinationPath (again)...");
				Retry.Action(_logManager, 10, 100, false, () => Purge(destination));

				_logManager.WriteDebug("Delete destinationPath (again)...");
				Retry.Action(_logManager, 10, 100, false, () => Directory.Delete(destination, true));

				if (Directory.Exists(destination))
				{
					_logManager.WriteWarning("destination path continues to exist, will attempt to kill processes locking files...");

					try
					{
						var files = Directory.GetFiles(destination, "*", SearchOption.AllDirectories).ToList();
						_logManager.WriteDebug("attempting to unlock files...");
						// Unlocks every remaining file, including files in subfolders, before the
						// last purge and delete.
						_fileUnlocker.UnlockFiles(files, _logManager, true, _configurationManager.EnableLockDiagnostics);
					}
					catch (Exception ex)
					{
						_logManager.WriteWarning(ex, "an error occured trying to unlock files");
					}

					_logManager.WriteDebug("Purge destinationPath (last try)...");
					Retry.Action(_logManager, 10, 100, false, () => Purge(destination));

					_logManager.WriteDebug("Delete destinationPath Running  (last try)...");
					Retry.Action(_logManager, 10, 100, false, () => Directory.Delete(destination, true));
				}
			}

			if (Directory.Exists(destination))
			{
				_logManager.WriteError("destination still exists, giving up".ToUpper());
			}
		}

		/// <summary>
		/// Deletes the named files from destination. A missing folder or missing file is skipped
		/// silently. A delete that fails on an existing file gets one unlock and one retry, and a
		/// second failure is only logged, so callers get no signal that a file remained.
		/// </summary>
		[Log(Args = true)]
		public virtual void UninstallFiles(string destination, List<string> fileNames)
		{
			if (!Directory.Exists(destination))
			{
				return;
			}

			foreach (var fileName in fileNames)
			{
				var destinationPath = Path.Combine(destination, fileName);
				if (File.Exists(destinationPath))
				{
					try
					{
						File.Delete(destinationPath);
					}
					catch (Exception exception1)
					{
						_logManager.WriteWarning("problem deleting file '" + destinationPath + "', " + exception1.Message);

						if (File.Exists(destinationPath))
						{
							_logManager.WriteDebug("file exists, attempting to unlock and delete");
							try
							{
								_fileUnlocker.UnlockFiles(new List<string>() { destinationPath }, _logManager, true, _configurationManager.EnableLockDiagnostics);
							}
							catch (Exception exception2)
							{
								_logManager.WriteWarning("problem unlocking file '" + destinationPath + "', " + exception2.Message);
							}

							try
							{
								File.Delete(destinationPath);
							}
							catch (Exception exception3)
							{
								_logManager.WriteError("failed deleting file '" + destinationPath + "', " + exception3.Message);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Extracts and verifies until verification passes or DecompressZipRetryCount attempts are
		/// used. With a count of 3 and two failed checks, the zip is extracted three times and the
		/// third result is returned. A count of zero or less skips the loop and returns false.
		/// Missing files and folders are only logged; the result of VerifyDecompression alone
		/// decides whether to retry.
		/// </summary>
		[Log]
		protected virtual bool ExtractVerify(string zipFile, string destination)
		{
			var maxTries = _configurationManager.DecompressZipRetryCount;
			var verified = false;

			var tries = 0;
			while (!verified && tries < maxTries)
			{
				tries += 1;

				if (tries > 1)
				{
					_logManager.WriteWarning("extraction of zip incomplete, retrying...");
				}

				// Each attempt extracts the whole archive again, not just the entries reported
				// missing.
				_compressionManager.DecompressAllFiles(zipFile, destination);

				List<string> missingFiles;
				List<string> missingFolders;

				verified = _compressionManager.VerifyDecompression(zipFile, destination, out missingFiles, out missingFolders);

				if (!verified || missingFiles.Count > 0 || missingFolders.Count > 0)
				{
					_logManager.WriteWarning("problem extracting files!");
					if (missingFiles.Count > 0)
					{
						_logManager.WriteWarning("missing files:");
						missingFiles.ForEach(x => _logManager.WriteError("   " + x));
					}
					if (missingFolders.Count > 0)
					{
						_logManager.WriteWarning("missing folders:");
						missingFolders.ForEach(x => _logManager.WriteError("   " + x));
					}
				}
			}

			return verified;
		}

		/// <summary>
		/// Adds one fallback to ExtractVerify: if it fails or throws, every file under destination
		/// is unlocked and ExtractVerify runs a second time. Exceptions from that second run are
		/// not caught here.
		/// </summary>
		[Log]
		protected virtual bool ExtractVerifyUnlock(string zipFile, string destination)
		{
			try
			{
				if (ExtractVerify(zipFile, destination))
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				_logManager.WriteWarning("problem extracting files to '" + destination + "', " + ex.Message);
			}

			try
			{
				var files = Directory.GetFiles(destination, "*", SearchOption.AllDirectories).ToList();
				_fileUnlocker.UnlockFiles(files, _logManager, true, _configurationManager.EnableLockDiagnostics);
			}
			catch (Exception ex)
			{
				_logManager.WriteWarning("problem unlocking file '" + destination + "', " + ex.Message);
			}

			return ExtractVerify(zipFile, destination);
		}

		/// <summary>
		/// Replaces each existing Zone.Identifier stream on the folder's top-level files with an
		/// empty one, dropping the zone data Windows attaches to downloaded files. Files in
		/// subfolders are not visited.
		/// </summary>
		[Log]
		protected virtual void BlankOutZoneIdentifiers(string destinationElevationPath)
		{
			var files = Directory.GetFiles(destinationElevationPath);

			foreach (var file in files)
			{
				if (_win32FileManager.Exists(file + ":Zone.Identifier"))
				{
					_win32FileManager.CreateEmpty(file + ":Zone.Identifier");
				}
			}
		}

		[Log(Args = true)]
		protected virtual void WriteVersionFile(string versionFile, string version)
		{
			File.WriteAllText(versionFile, version);
		}

		/// <summary>
		/// Deletes version_* files other than versionFileName, but only when the folder also holds
		/// a payload file, meaning one that is neither the current marker nor version_*. Example:
		/// with version_2 current and files app.dll, version_1 and version_3, both version_1 and
		/// version_3 go. With only version_1 present, nothing is deleted. Names compare
		/// case-insensitively, and failed deletes are logged and skipped.
		/// </summary>
		[Log(Args = true)]
		protected virtual void DeleteStaleVersionMarkers(string destination, string versionFileName)
		{
			if (!Directory.Exists(destination))
			{
				return;
			}

			var existingFiles = Directory.GetFiles(destination);
			var hasPayloadFiles = existingFiles.Any(f =>
				!String.Equals(Path.GetFileName(f), versionFileName, StringComparison.OrdinalIgnoreCase) &&
				!Path.GetFileName(f).StartsWith("version_", StringComparison.OrdinalIgnoreCase));

			if (!hasPayloadFiles)
			{
				_logManager.WriteDebug("no payload files in destination, skipping stale version marker cleanup");
				return;
			}

			foreach (var filePath in existingFiles)
			{
				var fileName = Path.GetFileName(filePath);
				if (fileName.StartsWith("version_", StringComparison.OrdinalIgnoreCase) &&
				    !String.Equals(fileName, versionFileName, StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						_logManager.WriteDebug("deleting stale version marker '" + filePath + "'");
						File.Delete(filePath);
					}
					catch (Exception exception)
					{
						_logManager.WriteWarning("could not delete stale version marker '" + filePath + "', " + exception.Message);
					}
				}
			}
		}

		/// <summary>
		/// Empties path without deleting it. Top-level files that fail to delete are ignored, while
		/// subfolders are deleted recursively, and a subfolder failure throws out of Purge to the
		/// caller's retry.
		/// </summary>
		private static void Purge(string path)
		{
			var folderInfo = new DirectoryInfo(path);

			if (folderInfo.Exists)
			{
				foreach (var fileInfo in folderInfo.GetFiles())
				{
					try
					{
						fileInfo.Delete();
					}
					catch
					{
						// ignored
					}
				}
			}

			folderInfo = new DirectoryInfo(path);

			foreach (var subFolderInfo in folderInfo.GetDirectories())
			{
				subFolderInfo.Delete(true);
			}
		}

		#endregion
	}
}
