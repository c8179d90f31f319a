using System.Collections.Generic;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Path = System.IO.Path;

namespace BrisaTec.ProfileUnity.Client.Module.Ini
{
	/// <summary>
	/// Writes or deletes values and sections of INI files at logon, one item at a time, each
	/// under its own filter.
	/// </summary>
	internal class IniModule : IIniModule
	{
		private readonly ILogManager _logManager;
		private readonly IFilterModule _filterModule;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		private readonly IIniParser _iniParser;

		public IniModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, IIniParser iniParser)
		{
			_logManager = logManager;
			_filterModule = filterModule;
			_moduleErrorHandler = moduleErrorHandler;
			_iniParser = iniParser;
		}

		[Log]
		public virtual void Logon(IList<IniFile> _iniFiles)
		{
			_logManager.WriteInfo("IniModule.Logon start");

			foreach (var iniFile in _iniFiles)
			{
				_moduleErrorHandler.Handle(Model.Module.INIFiles, () => Process(iniFile));
			}

			_logManager.WriteInfo("IniModule.Logon end");
		}

		[Log(Args = true)]
		protected virtual void Process(IniFile iniFile)
		{
			if (!_filterModule.Process(iniFile.Filter))
			{
				_logManager.WriteDebug("filter false, skipping '" + iniFile.Filespec + "'");
				return;
			}

			var folder = Path.GetDirectoryName(iniFile.Filespec);
			if (iniFile.Action == IniFileActionType.WriteValue && !string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			switch (iniFile.Action)
			{
				case IniFileActionType.WriteValue:
					_logManager.WriteDebug($"write [{iniFile.Section}] {iniFile.Value}={iniFile.Data} to '{iniFile.Filespec}'");
					_iniParser.Write(iniFile.Filespec, iniFile.Value, iniFile.Data, iniFile.Section);
					break;
				case IniFileActionType.DeleteValue:
					_logManager.WriteDebug($"delete [{iniFile.Section}] {iniFile.Value} from '{iniFile.Filespec}'");
					_iniParser.DeleteKey(iniFile.Filespec, iniFile.Value, iniFile.Section);
					break;
				case IniFileActionType.DeleteSection:
					_logManager.WriteDebug($"delete [{iniFile.Section}] from '{iniFile.Filespec}'");
					_iniParser.DeleteSection(iniFile.Filespec, iniFile.Section);
					break;
			}
		}
	}
}
