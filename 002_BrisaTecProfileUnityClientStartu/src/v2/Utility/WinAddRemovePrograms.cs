/*
 * Creates and removes a program's entry under the machine-wide Uninstall registry key, the list
 * Windows shows as installed programs, using WinAddRemoveProgramsData.Key as the subkey name.
 * Install writes nine values and fills in size and version when the data leaves them unset.
 * Uninstall deletes the whole subkey tree.
 */
namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Reflection;

	using Microsoft.Win32;

	using BrisaTec.ProfileUnity.Client.Framework.Logging;
	using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

	internal class WinAddRemovePrograms : IWinAddRemovePrograms
	{

		#region Construction / Destruction

		public WinAddRemovePrograms(IRegistryManager registryManager)
		{
			_registryManager = registryManager;
		}

		#endregion

		#region Fields

		/// <summary>
		/// The trailing backslash lets Key be appended directly as the subkey name.
		/// </summary>
		private const string RegistryKeyName = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Uninstall\";

		private readonly IRegistryManager _registryManager;

		#endregion

		#region Other Methods

		/// <summary>
		/// When EstimateSize is -1, the size is the recursive byte total of Destination divided by
		/// 1024 with integer division, so 5,000,000 bytes gives 4882 (KB). A null DisplayVersion
		/// falls back to the executing assembly's informational version, and First throws if that
		/// attribute is absent.
		/// </summary>
		[Log]
		public virtual void Install(WinAddRemoveProgramsData data)
		{
			var keyName = RegistryKeyName + data.Key;

			var estimateSize = data.EstimateSize == -1 ? GetDirectorySize(new DirectoryInfo(data.Destination)) / 1024 : data.EstimateSize;

			var version = data.DisplayVersion ?? Assembly.GetExecutingAssembly().GetCustomAttributes(true).
				OfType<AssemblyInformationalVersionAttribute>().First().InformationalVersion;

			_registryManager.SetValue(keyName, "Comments", data.Comments, RegistryValueKind.String, RegistryView.Default);
			_registryManager.SetValue(keyName, "DisplayIcon", data.DisplayIcon, RegistryValueKind.String, RegistryView.Default);
			_registryManager.SetValue(keyName, "DisplayName", data.DisplayName, RegistryValueKind.String, RegistryView.Default);
			_registryManager.SetValue(keyName, "DisplayVersion", version, RegistryValueKind.String, RegistryView.Default);
			_registryManager.SetValue(keyName, "EstimatedSize", estimateSize, RegistryValueKind.DWord, RegistryView.Default);
			_registryManager.SetValue(keyName, "NoModify", data.NoModify, RegistryValueKind.DWord, RegistryView.Default);
			_registryManager.SetValue(keyName, "NoRepair", data.NoRepair, RegistryValueKind.DWord, RegistryView.Default);
			_registryManager.SetValue(keyName, "Publisher", data.Publisher, RegistryValueKind.String, RegistryView.Default);
			_registryManager.SetValue(keyName, "UninstallString", data.UninstallString, RegistryValueKind.String, RegistryView.Default);
		}

		[Log]
		public virtual void Uninstall(WinAddRemoveProgramsData data)
		{
			var keyName = RegistryKeyName + data.Key;
			_registryManager.DeleteSubKeyTree(keyName, RegistryView.Default);
		}

		/// <summary>
		/// Sums file lengths at this level, then recurses into every subfolder.
		/// </summary>
		private long GetDirectorySize(DirectoryInfo directoryInfo)
		{
			return directoryInfo.GetFiles().Sum(fi => fi.Length) + directoryInfo.GetDirectories().Sum(di => GetDirectorySize(di));
		}

		#endregion
	}
}
