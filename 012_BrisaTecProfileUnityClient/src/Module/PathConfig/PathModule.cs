using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module.PathConfig
{
	/// <summary>
	/// Sets the user's Path variable (HKCU\Environment) at logon: Overwrite replaces it with the
	/// item's path, Append adds the path when it is not there yet.
	/// </summary>
	internal class PathModule : IPathModule
	{
		private const string EnvironmentKey = @"HKEY_CURRENT_USER\Environment";

		private readonly ILogManager _logManager;
		private readonly IFilterModule _filterModule;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		private readonly IRegistryManager _registryManager;

		public PathModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, IRegistryManager registryManager)
		{
			_logManager = logManager;
			_filterModule = filterModule;
			_moduleErrorHandler = moduleErrorHandler;
			_registryManager = registryManager;
		}

		[Log]
		public virtual void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.Path> _paths)
		{
			_logManager.WriteInfo("PathModule.Logon start");

			foreach (var path in _paths)
			{
				// Items run in list order. An Overwrite item therefore drops anything that earlier
				// Append items added.
				_moduleErrorHandler.Handle(Model.Module.Path, () => Process(path));
			}

			_logManager.WriteInfo("PathModule.Logon end");
		}

		[Log(Args = true)]
		protected virtual void Process(BrisaTec.ProfileUnity.Client.Common.Model.Path path)
		{
			if (!_filterModule.Process(path.Filter))
			{
				_logManager.WriteDebug("filter false, skipping '" + path.FullPath + "'");
				return;
			}

			// A missing Path value counts as empty.
			var current = _registryManager.GetValue(EnvironmentKey, "Path") ?? "";
			string updated;
			// Overwrite replaces every existing entry and skips the duplicate check.
			if (path.Action == PathActionType.Overwrite)
			{
				updated = path.FullPath;
			}
			else if (current.Split(';').Any(x => string.Equals(x.Trim(), path.FullPath, StringComparison.OrdinalIgnoreCase)))
			{
				// Entries match ignoring case and surrounding spaces, so " C:\Tools " already
				// counts as "c:\tools", and nothing is written.
				_logManager.WriteDebug("'" + path.FullPath + "' already in Path");
				return;
			}
			else
			{
				// Example: "C:\A;" plus "C:\B" gives "C:\A;C:\B"; the trailing ';' is trimmed so
				// no empty entry appears.
				updated = string.IsNullOrEmpty(current) ? path.FullPath : current.TrimEnd(';') + ";" + path.FullPath;
			}

			_logManager.WriteDebug("Path = '" + updated + "'");
			// Written as ExpandString so that %VAR% references in entries keep expanding.
			_registryManager.SetValue(EnvironmentKey, "Path", updated, RegistryValueKind.ExpandString);
		}
	}
}
