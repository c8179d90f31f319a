/*
 * Registers the logoff program's services with Ninject. The log manager gets its level and file
 * path as constructor arguments, computed once while the module loads, so both stay fixed for the
 * life of the kernel.
 */
using BrisaTec.ProfileUnity.Client.Common.OipLib.FileHandling.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.OipLib.FileHandling.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.OipLib.FileHandling.Amazon;
using BrisaTec.ProfileUnity.Client.Framework.OipLib.FileHandling.Google;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Logoff.Interface;
using BrisaTec.ProfileUnity.Client.OipLib.FileHandling.Azure;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.Logoff.IoC
{
	internal class NinjectSetup : NinjectModule
	{
		public override void Load()
		{
			// Both interfaces resolve to one shared instance for the kernel's lifetime.
			Bind<IConfigurationManager, IAppPathSettings>().To<ConfigurationManager>().InSingletonScope();
			Bind<IShutdownManager>().To<ShutdownManager>();
			// The log level and path are read once, here. They come from a ConfigurationManager built
			// without its file manager: that one logs through the ILogManager bound here, and the two
			// values never touch it.
			var configurationManager = new ConfigurationManager(Kernel.Get<IComputerInfo>(), null,
				Kernel.Get<IEnvironmentVariableTranslator>(), Kernel.Get<IRegistryManager>());
			// LogFileNameAndPathCalculated is evaluated here. The generated file name therefore
			// carries the module-load time, and the singleton LogManager writes to that one file.
			Bind<ILogManager>().To<LogManager>().InSingletonScope()
				.WithConstructorArgument("logLevelString", configurationManager.LogLevel)
				.WithConstructorArgument("logPath", configurationManager.LogFileNameAndPathCalculated);
			// These settings interfaces also resolve to ConfigurationManager, each bound in
			// singleton scope, and they read the same Settings.Default.
			Bind<IGoogleSettings>().To<ConfigurationManager>().InSingletonScope();
			Bind<IAzureSettings>().To<ConfigurationManager>().InSingletonScope();
			Bind<IS3Settings>().To<ConfigurationManager>().InSingletonScope();
			// The storage helper bindings have no scope, so each resolution creates a new helper.
			Bind<IAmazonS3HelperAdapter>().To<AmazonS3HelperAdapterExtended>();
			Bind<IAzureBlobHelper>().To<AzureBlobHelperExtended>();
			Bind<IS3HelperAdapter>().To<Framework.OipLib.FileHandling.Google.S3HelperAdapter>();
		}
	}
}
