/*
 * Adds the shared service bindings to a kernel that already has its modules loaded. Every binding
 * except the settings manager is a singleton.
 */
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.License.Service.IoC
{
	public class NinjectSetup
	{
		public void Load(IKernel kernel)
		{
			IKernel _ioc = kernel;
			_ioc.Bind<ISettingsManager, IAppPathSettings>().To<SettingsManager>();
			// Settings are resolved at once so the log level and log file path become fixed
			// constructor arguments for the singleton LogManager. The settings binding therefore
			// has to come first.
			ISettingsManager setting = _ioc.Get<ISettingsManager>();

			_ioc.Bind<ILogManager>().To<LogManager>().InSingletonScope().WithConstructorArgument("logLevelString", setting.LogLevel).WithConstructorArgument("logPath", setting.LogFile);
			_ioc.Bind<ILicenseService>().To<LicenseService>().InSingletonScope();
			_ioc.Bind<ILicenseUserManager>().To<LicenseUserManager>().InSingletonScope();
			_ioc.Bind<ICommandLineManager>().To<CommandLineManager>().InSingletonScope(); 
			_ioc.Bind<IProuNetClientService>().To<ProuNetClientService>().InSingletonScope();
			_ioc.Bind<IPhotonAgentService>().To<PhotonAgentService>().InSingletonScope();
		}
	}
}
