/*
 * Applies the registry deletions listed in the staging folder's registry INI files. It
 * deserializes every *.ini file except the *-filesystem.ini ones, which
 * ClassicArchiveFileSystemIniRestore handles, and drops null results. For each INI it removes
 * trees, then keys, then values from the default registry view. Each deletion is tried on its own
 * and any exception is ignored, so a missing key does not stop the rest.
 */
using System;
using System.IO;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module.Portability.V2.Restore
{
	internal class ClassicArchiveRegistryIniRestore
		: IClassicArchiveRegistryIniRestore
	{
		private readonly IClassicArchiveRegistryIniSerializer _classicArchiveRegistryIniSerializer;
		private readonly ILogManager _logManager;
		private readonly IRegistryManager _registryManager;

		public ClassicArchiveRegistryIniRestore(
			ILogManager logManager
			, IClassicArchiveRegistryIniSerializer classicArchiveRegistryIniSerializer
			, IRegistryManager registryManager)
		{
			_logManager = logManager;
			_classicArchiveRegistryIniSerializer = classicArchiveRegistryIniSerializer;
			_registryManager = registryManager;
		}

		[LogAttribute(Args = true)]
		public virtual void Restore(string path)
		{
			// The EndsWith check keeps only exact ".ini" names, because a three-letter extension
			// in a search pattern also matches longer extensions such as ".inix".
			var iniFileList =
				Directory.GetFiles(path, "*.ini")
					.Where(x => x.EndsWith(".ini"))
					.Where(s => !s.EndsWith("-filesystem.ini"))
					.ToArray();

			if (iniFileList.Length == 0)
			{
				_logManager.WriteDebug("no files to process, skipping");
				return;
			}

			var iniList = iniFileList.Select(file => DeserializeIni(file)).Where(registryArchiveIni => registryArchiveIni != null).ToList();

			string key = null, value = null;
			foreach (var registryArchiveIni in iniList)
			{
				_logManager.WriteDebug("registryArchiveIni.File = " + registryArchiveIni.File);

				foreach (var treeToDelete in registryArchiveIni.TreesToDelete)
				{
					_logManager.WriteDebug("treeToDelete = " + treeToDelete);
					try
					{
						_registryManager.DeleteSubKeyTree(ExpandRegistryPath(treeToDelete), RegistryView.Default);
					}
					catch (Exception)
					{
						//ignored
					}
				}

				// Keys are removed with DeleteSubKeyTree, just like trees, so a listed key loses
				// its subkeys as well.
				foreach (var keyToDelete in registryArchiveIni.KeysToDelete)
				{
					_logManager.WriteDebug("keyToDelete = " + keyToDelete);
					try
					{
						_registryManager.DeleteSubKeyTree(ExpandRegistryPath(keyToDelete), RegistryView.Default);
					}
					catch (Exception)
					{
						//ignored
					}
				}

				foreach (var valueToDelete in registryArchiveIni.ValuesToDelete)
				{
					_logManager.WriteDebug("valueToDelete = " + valueToDelete);
					try
					{
						// The full path is split into a key and a value name before the value is
						// deleted. The key and value variables are reused on every pass.
						_registryManager.SplitRegistryKeyValue(ExpandRegistryPath(valueToDelete), out key, out value);
                        _registryManager.DeleteValue(key, value, RegistryView.Default);
					}
					catch (Exception)
					{
					//ignored
					}
				}
			}
		}

		/// <summary>
		/// A path without a hive gets the current user hive: "Software\App" becomes
		/// "HKEY_CURRENT_USER\Software\App", while "HKEY_LOCAL_MACHINE\Software\App" is returned
		/// unchanged.
		/// </summary>
		private static string ExpandRegistryPath(string path)
		{
			if (path.StartsWith("HKEY_"))
			{
				return path;
			}
			return "HKEY_CURRENT_USER\\" + path;
		}

		private RegistryArchiveIni DeserializeIni(string file)
		{
			return _classicArchiveRegistryIniSerializer.Deserialize(file);
		}
	}
}
