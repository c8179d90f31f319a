/*
 * Exports the registry part of a classic archive to a registry file and returns whether anything
 * was written. Create first rejects an archive whose tree, key and value include lists are all
 * empty. It then makes sure the staging folder exists, logs all six include and exclude lists, and
 * passes them to the registry file manager. A false result, from either the empty check or the
 * export, means the caller should expect no registry file.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Backup
{
	internal class ClassicArchiveRegistryBackup : IClassicArchiveRegistryBackup
	{
		private readonly ILogManager _logManager;

		private readonly IRegistryFileManager _registryFileManager;

		public ClassicArchiveRegistryBackup(
			IRegistryFileManager registryFileManager
			, ILogManager logManager
			)
		{
			_registryFileManager = registryFileManager;
			_logManager = logManager;
		}

		[LogAttribute]
		public virtual bool Create(ClassicArchive classicArchive)
		{
			// Exclude lists play no part in this check: with nothing to include there is nothing
			// to export, so an archive with only exclusions returns false before touching the
			// disk.
			if (
				classicArchive.RegistryArchive.TreesToInclude.Count == 0
				&& classicArchive.RegistryArchive.KeysToInclude.Count == 0 
				&& classicArchive.RegistryArchive.ValuesToInclude.Count == 0
				)
			{
				return false;
			}

			// The staging folder is created here so the export has a place to write when
			// RegistryArchive.File points inside it.
			if (!Directory.Exists(classicArchive.StagingPath))
			{
				Directory.CreateDirectory(classicArchive.StagingPath);
			}

			_logManager.WriteDebug("TreesToInclude");
			foreach (var val in classicArchive.RegistryArchive.TreesToInclude)
			{
				_logManager.WriteDebug("   " + val);
			}

			_logManager.WriteDebug("KeysToInclude");
			foreach (var val in classicArchive.RegistryArchive.KeysToInclude)
			{
				_logManager.WriteDebug("   " + val);
			}

			_logManager.WriteDebug("ValuesToInclude");
			foreach (var val in classicArchive.RegistryArchive.ValuesToInclude)
			{
				_logManager.WriteDebug("   " + val);
			}

			_logManager.WriteDebug("TreesToExclude");
			foreach (var val in classicArchive.RegistryArchive.TreesToExclude)
			{
				_logManager.WriteDebug("   " + val);
			}

			_logManager.WriteDebug("KeysToExclude");
			foreach (var val in classicArchive.RegistryArchive.KeysToExclude)
			{
				_logManager.WriteDebug("   " + val);
			}

			_logManager.WriteDebug("ValuesToExclude");
			foreach (var val in classicArchive.RegistryArchive.ValuesToExclude)
			{
				_logManager.WriteDebug("   " + val);
			}

			// The export writes to RegistryArchive.File in .reg format. The out value is
			// discarded, so only the boolean result decides what Create returns.
			var bOk = _registryFileManager.Export(
				classicArchive.RegistryArchive.TreesToInclude,
				classicArchive.RegistryArchive.KeysToInclude,
				classicArchive.RegistryArchive.ValuesToInclude,
				classicArchive.RegistryArchive.TreesToExclude,
				classicArchive.RegistryArchive.KeysToExclude,
				classicArchive.RegistryArchive.ValuesToExclude,
				classicArchive.RegistryArchive.File, Format.Reg, out _);
			if (!bOk)
			{
				_logManager.WriteDebug("no registry items to export, skipping");
				return false;
			}

			return true;
		}
	}
}
