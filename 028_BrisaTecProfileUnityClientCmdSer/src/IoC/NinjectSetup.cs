/*
 * Registers the command service's interface-to-implementation bindings, almost all as singletons,
 * so every consumer shares one instance of each manager and service. The order matters: settings
 * are bound first and resolved at once, so their log level and log path can become constructor
 * arguments of the log manager.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.CmdService.DataAccess;
using BrisaTec.ProfileUnity.Client.CmdService.Extras;
using BrisaTec.ProfileUnity.Client.CmdService.Extras.AppAttach;
using BrisaTec.ProfileUnity.Client.CmdService.Framework;
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using BrisaTec.ProfileUnity.Client.CmdService.Service;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.CmdService.IoC
{
	public class NinjectSetup
	{
		public void Load(IKernel kernel)
		{
			// No scope is given, so each resolution of ISettingsManager or IAppPathSettings
			// creates a new SettingsManager. The singleton on the next line covers only the three
			// cloud-settings interfaces, which share their own separate instance.
			kernel.Bind<ISettingsManager, IAppPathSettings>().To<SettingsManager>();
			kernel.Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<SettingsManager>().InSingletonScope();
			// Resolved during registration, so the log level and path are read once. The singleton
			// log manager keeps those values for the process lifetime.
			var settings = kernel.Get<ISettingsManager>();
			// The argument names must match LogManager's constructor parameter names, or Ninject
			// will not apply them.
			kernel.Bind<ILogManager>().To<LogManager>().InSingletonScope().WithConstructorArgument("logLevelString", settings.LogLevel)
				.WithConstructorArgument("logPath", settings.LogFile);
			kernel.Bind<IUserUtility>().To<UserUtility>().InSingletonScope();
			kernel.Bind<INetworkChangeService>().To<NetworkChangeService>().InSingletonScope();
			// As a singleton, every consumer shares one DataAccessService, and with it one event
			// subscriber list and one folder watcher.
			kernel.Bind<IDataAccessService>().To<DataAccessService>().InSingletonScope();
			kernel.Bind<IModelMapper>().To<ModelMapper>().InSingletonScope();
			kernel.Bind<IModelService>().To<ModelService>().InSingletonScope();
			kernel.Bind<IJobManager>().To<JobManager>().InSingletonScope();
			kernel.Bind<IProcessTracker>().To<ProcessTracker>().InSingletonScope();
			kernel.Bind<IUserManager>().To<UserManager>().InSingletonScope();
			kernel.Bind<ICmdExecutor>().To<CmdExecutor>().InSingletonScope();
			kernel.Bind<IIntervalJobService>().To<IntervalJobService>().InSingletonScope();
			kernel.Bind<IProcessMonitorManager>().To<ProcessMonitorManager>().InSingletonScope();
			kernel.Bind<IPcoIpManager>().To<PcoIpManager>().InSingletonScope();
			kernel.Bind<IProcessJobService>().To<ProcessJobService>().InSingletonScope();
			// Qualified with Service because CmdService alone refers to the enclosing namespace
			// segment.
			kernel.Bind<ICmdService>().To<Service.CmdService>().InSingletonScope();
			kernel.Bind<IAppStreamPrewarm>().To<AppStreamPrewarm>().InSingletonScope();
			kernel.Bind<IClientOptimization>().To<ClientOptimization>().InSingletonScope();
			kernel.Bind<IMonitorRegUserInit>().To<MonitorRegUserInit>().InSingletonScope();
			kernel.Bind<IDetachProfileDisk>().To<DetachProfileDisk>().InSingletonScope();
			kernel.Bind<IDetachVirtualDiskV2>().To<DetachVirtualDiskV2>().InSingletonScope();
			kernel.Bind<IDetachVirtualDisks>().To<DetachVirtualDisks>().InSingletonScope();
            kernel.Bind<ILastBootTracker>().To<LastBootTracker>().InSingletonScope();
            kernel.Bind<ILogoffShutdown>().To<LogoffShutdown>().InSingletonScope();
            kernel.Bind<ITokenFileCleanup>().To<TokenFileCleanup>().InSingletonScope();
            kernel.Bind<IAppAttachIntegration>().To<AppAttachIntegration>().InSingletonScope();
        }
	}
}
