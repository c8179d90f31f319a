/*
 * Installs, reconfigures or removes the client Windows service in the Client.NET folder. It uses
 * the saved credentials, a registry value and configuration to decide whether the service runs as
 * LocalSystem or as a named account. Install reads the credentials and may create a missing local
 * account. It then uninstalls (no credentials and no LocalSystem choice), does nothing (install
 * flag below Install), or waits for the AppStream agent and the client executable before
 * installing or updating the service. An already installed service gets its logon credentials
 * replaced and is started, then restarted if its config needed repair.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Framework.DirectoryServices;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Startup.Utility;
using BrisaTec.ProfileUnity.Client.Startup.v2.Utility;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.app.ClientNet
{
	internal class ProuNetClientService : IProuNetClientService
	{
		public const string ConfigFileName = "BrisaTec.ProfileUnity.Client.Service.exe.config";

		public static string ServiceName = "ProuNetClientService";

		private readonly string _configFile;

		private readonly IConfigurationManager _configurationManager;

		private readonly string _destination;

		private readonly InstallFlag _installFlag;

		private readonly ILogManager _logManager;

		private readonly IPhotonAgentService _photonAgentService;

		private readonly IBrisaTecProfileUnityClientServiceExeCreds _brisaTecProfileUnityClientServiceExeCreds;

		private readonly ServiceData _serviceData;

		private readonly IServiceInstaller _serviceInstaller;

		private readonly IServiceManager _serviceManager;

		private readonly string _source;

		private readonly IWaitForClientExeToFinish _waitForClientExeToFinish;

		private readonly IXmlFileRepair _xmlFileRepair;

		private readonly IDirectoryServicesUtil _directoryServicesUtil;

		private readonly IRegistryManager _registryManager;

		public ProuNetClientService(IServiceInstaller serviceInstaller, IWaitForClientExeToFinish waitForClientExeToFinish, IConfigurationManager configurationManager, IBrisaTecProfileUnityClientServiceExeCreds brisaTecProfileUnityClientServiceExeCreds, IPhotonAgentService photonAgentService, IServiceManager serviceManager, ILogManager logManager, IXmlFileRepair xmlFileRepair, IDirectoryServicesUtil directoryServicesUtil, IRegistryManager registryManager)
		{
			string text = "Client.NET";
			_serviceInstaller = serviceInstaller;
			_waitForClientExeToFinish = waitForClientExeToFinish;
			_configurationManager = configurationManager;
			_brisaTecProfileUnityClientServiceExeCreds = brisaTecProfileUnityClientServiceExeCreds;
			_photonAgentService = photonAgentService;
			_serviceManager = serviceManager;
			_logManager = logManager;
			_xmlFileRepair = xmlFileRepair;
			_directoryServicesUtil = directoryServicesUtil;
			_registryManager = registryManager;
			_installFlag = configurationManager.InstallClientDotNet_ProuNetClientService;
			// Username and Password here are placeholders. Install overwrites them, with null for
			// LocalSystem or with the real account, before it calls the installer for a new
			// service.
			_serviceData = new ServiceData
			{
				Name = ServiceName,
				DisplayName = "Renvetor Labs Client Service",
				Description = "Manages running ProfileUnity client on computer startup.",
				Exe = "BrisaTec.ProfileUnity.Client.Service.exe",
				BootFlag = ServiceBootFlag.AutoStart,
				Username = "will be updated further down",
				Password = "will be updated further down"
			};
			_source = configurationManager.SourcePathCalculated;
			_destination = Path.Combine(configurationManager.DestinationPathCalculated, text);
			_configFile = Path.Combine(_destination, "BrisaTec.ProfileUnity.Client.Service.exe.config");
		}

		[Log]
		public virtual void Install()
		{
			string domain;
			string username;
			string password;
			// flag records whether the credentials were read. The out values are used below even
			// when it is false, so empty or null values fall into the branches that test for them.
			bool flag = _brisaTecProfileUnityClientServiceExeCreds.Read(_source, updateCache: true, chopUsername: true, out domain, out username, out password);
			string value = _registryManager.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Renvetor Labs\\ProfileUnity", "ClientServiceUseSystem");
			_logManager.WriteDebug("username                      : " + username);
			_logManager.WriteDebug("regClientServiceUseSystem     : " + value);
			_logManager.WriteDebug($"config.ClientServiceUseSystem : {_configurationManager.ClientServiceUseSystem}");
			// LocalSystem is chosen when any one source asks for it: a username of LOCALSYSTEM in
			// any letter case, a registry value of exactly "1", or ClientServiceUseSystem in
			// configuration. A registry value of "true", for example, does not count, but the
			// config flag alone does.
			bool flag2 = !string.IsNullOrEmpty(username) && username.ToUpper() == "LOCALSYSTEM";
			flag2 = flag2 || value == "1";
			flag2 = flag2 || _configurationManager.ClientServiceUseSystem;
			if (flag2)
			{
				_logManager.WriteDebug("installAsLocalSystem == true, will not attempt to create user");
			}
			else if (!string.IsNullOrEmpty(username))
			{
				bool flag3 = false;
				bool flag4 = false;
				string text = _serviceInstaller.CombineDomainAndUsername(domain, username);
				try
				{
					// A failing existence check is not fatal. flag4 remembers it, so a later
					// creation failure can be treated as the user possibly already existing.
					flag3 = _directoryServicesUtil.UserExists(text);
				}
				catch (Exception ex)
				{
					_logManager.WriteInfo("DomainDirectoryServices.UserExists failed with exception. " + ((object)ex).GetType().Name + " " + ex.Message);
					flag4 = true;
				}
				try
				{
					// Creation is tried only for a missing user with a non-null password, and only
					// when the domain means this machine: empty, ".\", "." or the machine name in
					// any case. Accounts in other domains are never created here.
					if (!flag3 && password != null)
					{
						if (string.IsNullOrEmpty(domain) || domain == ".\\" || domain == "." || domain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
						{
							_logManager.WriteDebug("domain is empty or '.\\' or '.' or MachineName, will attempt to create user");
							_directoryServicesUtil.CreateUser(text, password);
						}
						else
						{
							_logManager.WriteDebug("domain is NOT empty or '.\\' or '.' or MachineName, will NOT attempt to create user");
						}
					}
				}
				catch (Exception ex2)
				{
					// If the existence check worked and creation failed, the service is
					// uninstalled and Install stops. If the check itself had thrown, the failure
					// is only logged and the install continues.
					if (flag4)
					{
						_logManager.WriteWarning("unable to create client service user, but a userexists exception previously occured... so maybe the user does exist?, will ignore and continue. exception:  " + ((object)ex2).GetType().Name + " " + ex2.Message + " " + ex2.StackTrace);
					}
					else
					{
						_logManager.WriteWarning("unable to create client service user.  " + ((object)ex2).GetType().Name + " " + ex2.Message + " " + ex2.StackTrace);
						Uninstall();
						return;
					}
				}
			}
			// With no credentials read and no LocalSystem choice there is no account to run under,
			// so the service is removed instead.
			if (!flag && !flag2)
			{
				_logManager.WriteDebug(".creds file does not exist, will uninstall instead, done");
				Uninstall();
			}
			else if (!ExtensionClass.AtLeast(_installFlag, InstallFlag.Install))
			{
				// Reached when the install flag is below InstallFlag.Install; the service is then
				// left exactly as it is.
				_logManager.WriteDebug($"installFlag: '{_installFlag}', done");
			}
			else
			{
				// Both waits come before the config repair and any service change. Those happen
				// only after the fixed AppStream delay and after the client executable has
				// finished.
				WaitIfPhotonAgentDetected();
				_waitForClientExeToFinish.Wait();
				bool repairNeeded = _xmlFileRepair.Repair(_configFile);
				// flag5 holds the state before any change. The restart check at the end relies on
				// it, so a service installed just now is never restarted.
				bool flag5 = _serviceInstaller.IsInstalled(_serviceData);
				if (!_serviceInstaller.IsInstalled(_serviceData))
				{
					_logManager.WriteDebug("service is not yet installed");
					if (flag2)
					{
						_logManager.WriteDebug("installing service as local system");
						_serviceData.Username = null;
						_serviceData.Password = null;
						_serviceInstaller.Install(_serviceData, _destination, _installFlag);
					}
					else
					{
						_logManager.WriteDebug("installing service as user");
						// A named account must first receive the logon-as-a-service right. If
						// granting it fails, the service is not installed and Install ends without
						// an error.
						if (!_serviceInstaller.GiveUserLogOnAsAServiceRights(domain, username))
						{
							_logManager.WriteWarning("did not give user logon as a service rights, will not install service");
						}
						else
						{
							_serviceData.Username = _serviceInstaller.CombineDomainAndUsername(domain, username);
							_serviceData.Password = password;
							_serviceInstaller.Install(_serviceData, _destination, _installFlag);
						}
					}
				}
				else
				{
					_logManager.WriteDebug("service is installed");
					if (flag2)
					{
						// Null domain, username and password switch the existing service to
						// LocalSystem. Otherwise the service gets the account read from the
						// credentials.
						_serviceInstaller.UpdateServiceCreds(_serviceData, null, null, null);
					}
					else
					{
						_serviceInstaller.UpdateServiceCreds(_serviceData, domain, username, password);
					}
					_logManager.WriteDebug("ServiceStart: starting " + _serviceData.Name + " (already installed, creds updated)");
					_serviceInstaller.Start(_serviceData);
				}
				// An already installed service was started above and is restarted here as well
				// when its config file needed repair.
				if (flag5 && repairNeeded)
				{
					_logManager.WriteDebug("ServiceStart: restarting " + _serviceData.Name + " (config repaired while already installed)");
					_serviceInstaller.Restart(_serviceData);
				}
			}
		}

		[Log]
		public virtual void Uninstall()
		{
			_serviceInstaller.Uninstall(_serviceData, _destination, true);
		}

		/// <summary>
		/// Blocks the calling thread for WaitTimeIfAppStreamDetectedInMs milliseconds when the
		/// photon (AppStream) agent is installed, and returns at once otherwise. The delay is a
		/// single fixed sleep, not a poll.
		/// </summary>
		[Log]
		protected virtual void WaitIfPhotonAgentDetected()
		{
			if (!_photonAgentService.IsInstalled())
			{
				_logManager.WriteDebug("photon agent (appstream) not installed, done");
				return;
			}
			_logManager.WriteDebug($"detected photon agent (appstream), will wait for {_configurationManager.WaitTimeIfAppStreamDetectedInMs} ms before proceeding.");
			Thread.Sleep(_configurationManager.WaitTimeIfAppStreamDetectedInMs);
		}
	}
}
