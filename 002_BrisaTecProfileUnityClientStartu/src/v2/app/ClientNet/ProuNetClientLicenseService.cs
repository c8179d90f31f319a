/*
 * Installs and removes the license Windows service, whose files sit in the Client.NET folder under
 * the configured destination. Install first lets the XML repair fix the service's .exe.config and
 * records whether the service already exists. It then writes the current client settings into that
 * config and installs according to InstallClientDotNet_ProuNetClientLicenseService. The service is
 * restarted only when an existing install had its config repaired.
 */
using System;
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet
{
	internal class ProuNetClientLicenseService : IProuNetClientLicenseService
	{
		private readonly IClientSettingsManager _clientSettingsManager;

		private readonly string _configFile;

		private readonly IConfigurationManager _configurationManager;

		private readonly string _destination;

		private readonly InstallFlag _installFlag;

		private readonly ILogManager _logManager;

		private readonly ServiceData _serviceData;

		private readonly IServiceInstaller _serviceInstaller;

		private readonly IXmlFileRepair _xmlFileRepair;

		public ProuNetClientLicenseService(IServiceInstaller serviceInstaller, IConfigurationManager configurationManager, IClientSettingsManager clientSettingsManager, ILogManager logManager, IXmlFileRepair xmlFileRepair)
		{
			string text = "Client.NET";
			_serviceInstaller = serviceInstaller;
			_configurationManager = configurationManager;
			_clientSettingsManager = clientSettingsManager;
			_logManager = logManager;
			_xmlFileRepair = xmlFileRepair;
			_installFlag = configurationManager.InstallClientDotNet_ProuNetClientLicenseService;
			_serviceData = new ServiceData
			{
				Name = "ProuNetClientLicenseService",
				DisplayName = "Renvetor Labs Client License Service",
				Description = "Manages licensing for ProfileUnity.",
				Exe = "BrisaTec.ProfileUnity.Client.License.Service.exe",
				BootFlag = ServiceBootFlag.AutoStart
			};
			// Both paths are fixed at construction from DestinationPathCalculated, so the
			// destination is not recalculated later.
			_destination = Path.Combine(configurationManager.DestinationPathCalculated, text);
			_configFile = Path.Combine(_destination, "BrisaTec.ProfileUnity.Client.License.Service.exe.config");
		}

		[Log]
		public virtual void Install()
		{
			// The repair and the installed check run before Install. Afterwards the service would
			// always look installed, and a service installed just now would also be restarted.
			bool repairNeeded = _xmlFileRepair.Repair(_configFile);
			bool flag = _serviceInstaller.IsInstalled(_serviceData);
			SetConfigFile();
			_serviceInstaller.Install(_serviceData, _destination, _installFlag);
			if (flag && repairNeeded)
			{
				_serviceInstaller.Restart(_serviceData);
			}
		}

		[Log]
		public virtual void Uninstall()
		{
			_serviceInstaller.Uninstall(_serviceData, _destination, true);
		}

		[Log]
		protected virtual void SetConfigFile()
		{
			// Settings are reloaded from the source path with the cache refreshed. A null result
			// or a missing config file is only logged as an error: the config is left untouched
			// and Install carries on.
			ClientSettings clientSettings = _clientSettingsManager.Get(updateCache: true, _configurationManager.SourcePathCalculated);
			_logManager.WriteDebug($"clientSettings       : {clientSettings}");
			_logManager.WriteDebug("licenseExeConfigFile : " + _configFile);
			if (clientSettings == null)
			{
				_logManager.WriteError("clientSettings does not exist, done");
			}
			else if (!File.Exists(_configFile))
			{
				_logManager.WriteError("config does not exist, done".ToUpper());
			}
			else
			{
				BrisatecLicenseServiceExeConfig.Update(clientSettings, _configFile);
			}
		}
	}
}
