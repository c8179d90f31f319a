/*
 * Binds this tool's settings interfaces to SettingsManager and sets up the logger from those
 * settings.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.TokenCache.IoC
{
	internal class NinjectSetup : NinjectModule
	{
		public override void Load()
		{
			// No scope here, so each request builds a fresh SettingsManager, while the credential
			// interfaces share one singleton.
			Bind<ISettingsManager, IAppPathSettings>()
				.To<SettingsManager>();
			Bind<Common.Credential.AmazonS3.IS3Settings, Common.Credential.Google.IGoogleSettings, Common.Credential.Azure.IAzureSettings>()
				.To<SettingsManager>()
				.InSingletonScope();
			// Kernel.Get runs inside Load, so the log level and timestamped log file name are read
			// once, and SettingsManager's dependencies must already be bound.
			Bind<ILogManager>()
				.To<LogManager>()
				.InSingletonScope()
				.WithConstructorArgument("logLevelString", Kernel.Get<ISettingsManager>().LogLevel)
				.WithConstructorArgument("logPath", Kernel.Get<ISettingsManager>().LogFile);
		}
	}
}
