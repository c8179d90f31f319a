/*
 * Installs and removes the command Windows service in the Client.NET folder under the configured
 * destination. It follows the same order as the license service but does not change the config's
 * contents. Install repairs the .exe.config, notes whether the service already existed, and
 * installs according to InstallClientDotNet_ProuNetCmdService. It restarts only a service that was
 * already installed and whose config was repaired.
 */
using System.IO;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.CmdService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet
{
	internal class ProuNetCmdService : IProuNetCmdService
	{
		public const string ConfigFileName = "BrisaTec.ProfileUnity.Client.CmdService.exe.config";

		private readonly string _configFile;

		private readonly string _destination;

		private readonly InstallFlag _installFlag;

		private readonly BrisaTec.ProfileUnity.Client.Common.Services.CmdService.IProuNetCmdService _prouNetCmdService;

		private readonly ServiceData _serviceData;

		private readonly IServiceInstaller _serviceInstaller;

		private readonly IXmlFileRepair _xmlFileRepair;

		public ProuNetCmdService(BrisaTec.ProfileUnity.Client.Common.Services.CmdService.IProuNetCmdService prouNetCmdService, IServiceInstaller serviceInstaller, IConfigurationManager configurationManager, IXmlFileRepair xmlFileRepair)
		{
			string text = "Client.NET";
			_prouNetCmdService = prouNetCmdService;
			_serviceInstaller = serviceInstaller;
			_xmlFileRepair = xmlFileRepair;
			_installFlag = configurationManager.InstallClientDotNet_ProuNetCmdService;
			_serviceData = new ServiceData
			{
				Name = "ProuNetCmdService",
				DisplayName = "Renvetor Labs Command Service",
				Description = "Manages ProfileUnity triggers.",
				Exe = "BrisaTec.ProfileUnity.Client.CmdService.exe",
				BootFlag = ServiceBootFlag.AutoStart
			};
			// The destination and config paths are derived once in the constructor from
			// DestinationPathCalculated.
			_destination = Path.Combine(configurationManager.DestinationPathCalculated, text);
			_configFile = Path.Combine(_destination, "BrisaTec.ProfileUnity.Client.CmdService.exe.config");
		}

		[Log]
		public virtual void Install()
		{
			// The repair result and the installed state are both captured before Install. Checked
			// afterwards, the service would always count as installed and a fresh install would
			// also be restarted.
			bool repairNeeded = _xmlFileRepair.Repair(_configFile);
			bool flag = _serviceInstaller.IsInstalled(_serviceData);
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
	}
}
