using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module.InternetProxy
{
	/// <summary>
	/// Writes the user's proxy settings (Internet Settings in HKCU) at logon: automatic
	/// detection, the configuration script, and the proxy server with its exclusions.
	/// </summary>
	internal class InternetProxyModule : IInternetProxyModule
	{
		private const string SettingsKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";

		private readonly ILogManager _logManager;
		private readonly IFilterModule _filterModule;
		private readonly IModuleErrorHandler _moduleErrorHandler;
		private readonly IRegistryManager _registryManager;

		public InternetProxyModule(ILogManager logManager, IFilterModule filterModule, IModuleErrorHandler moduleErrorHandler, IRegistryManager registryManager)
		{
			_logManager = logManager;
			_filterModule = filterModule;
			_moduleErrorHandler = moduleErrorHandler;
			_registryManager = registryManager;
		}

		[Log]
		public virtual void Logon(IList<BrisaTec.ProfileUnity.Client.Common.Model.InternetProxy> _proxyOptions)
		{
			_logManager.WriteInfo("InternetProxyModule.Logon start");

			foreach (var proxy in _proxyOptions)
			{
				// Items are applied in list order to the same values, so a later item that passes
				// its filter overwrites what an earlier one wrote.
				_moduleErrorHandler.Handle(Model.Module.InternetProxy, () => Process(proxy));
			}

			_logManager.WriteInfo("InternetProxyModule.Logon end");
		}

		[Log(Args = true)]
		protected virtual void Process(BrisaTec.ProfileUnity.Client.Common.Model.InternetProxy proxy)
		{
			if (!_filterModule.Process(proxy.Filter))
			{
				_logManager.WriteDebug("filter false, skipping");
				return;
			}

			// AutoDetect is written, as 1 or 0, for every item that passes its filter, so an item
			// can also turn detection off.
			_registryManager.SetValue(SettingsKey, "AutoDetect", proxy.DetectSettings ? 1 : 0, RegistryValueKind.DWord);

			if (proxy.UseScript)
			{
				// A null ScriptAddress writes an empty URL rather than keeping the old one.
				_registryManager.SetValue(SettingsKey, "AutoConfigURL", proxy.ScriptAddress ?? "", RegistryValueKind.String);
			}
			else if (_registryManager.HasValue(SettingsKey, "AutoConfigURL"))
			{
				// With the script off, the value is removed rather than blanked; HasValue is
				// checked first so that an absent value is never deleted.
				_registryManager.DeleteValue(SettingsKey, "AutoConfigURL");
			}

			// When the proxy server is off, only ProxyEnable changes; ProxyServer and
			// ProxyOverride keep whatever they held.
			_registryManager.SetValue(SettingsKey, "ProxyEnable", proxy.UseProxyServer ? 1 : 0, RegistryValueKind.DWord);
			if (proxy.UseProxyServer)
			{
				// A port of 0 or less leaves the address as given: "proxy" with port 8080 gives
				// "proxy:8080", and with port 0 it stays "proxy".
				_registryManager.SetValue(SettingsKey, "ProxyServer", proxy.ProxyPort > 0 ? proxy.ProxyAddress + ":" + proxy.ProxyPort : proxy.ProxyAddress, RegistryValueKind.String);

				// Exclusions are ';'-separated; "<local>" bypasses the proxy for names without a dot.
				var exclude = proxy.Exclude ?? "";
				if (proxy.BypassProxyForLocal)
				{
					// Trailing ';' is trimmed so no empty entry appears: "a.com;" becomes
					// "a.com;<local>", and an empty list becomes just "<local>".
					exclude = string.IsNullOrEmpty(exclude) ? "<local>" : exclude.TrimEnd(';') + ";<local>";
				}
				_registryManager.SetValue(SettingsKey, "ProxyOverride", exclude, RegistryValueKind.String);
			}
		}
	}
}
