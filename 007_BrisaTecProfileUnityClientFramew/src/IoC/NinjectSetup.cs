/*
 * Maps every framework service interface to its implementation for a Ninject kernel. Classes
 * resolved through these bindings get their own constructor dependencies from the same kernel.
 * Every binding uses Ninject's default transient scope, so each request builds a new object,
 * except the network connectivity checker, which is shared.
 */
using System.Diagnostics.CodeAnalysis;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Common.Files;
using BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2;
using BrisaTec.ProfileUnity.Client.Framework.Compression;
using BrisaTec.ProfileUnity.Client.Framework.Compression.Lou;
using BrisaTec.ProfileUnity.Client.Framework.DirectoryServices;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry.Lbr;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Net;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Reflection;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.Sys.Io.Cloud;
using BrisaTec.Sys.Io.Cloud.Win;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.Framework.IoC
{
	public class NinjectSetup : NinjectModule
	{
		#region Ninject Binding Setup
		/// <summary>
		/// Ninject calls this once when the module is loaded into a kernel. The bindings take
		/// effect only after that, so resolution must come after loading.
		/// </summary>
		public override void Load()
		{
			// Each interface has exactly one unconditional binding here. Adding a second one for
			// the same interface would make Ninject unable to choose when resolving it.
			Bind<IAppPaths>().To<AppPaths>();
			Bind<IVhdExeCommand>().To<VhdExeCommand>();
			Bind<ICimExeCommand>().To<CimExeCommand>();
			Bind<IResourceReader>().To<ResourceReader>();
			Bind<IDiskPartMui>().To<DiskPartMui>();
			Bind<IDiskPart>().To<DiskPart>();
			Bind<IVhdExeCommandV2>().To<VhdExeCommandV2>();
			Bind<IVhdExeCommandV3>().To<VhdExeCommandV3>();
			Bind<ILwChildVhdExeCommand>().To<LwChildVhdExeCommand>();
			Bind<IPlayerExeCommand>().To<PlayerExeCommand>();
			Bind<ITriggerExeCommand>().To<TriggerExeCommand>();
			Bind<IClientExeCommand>().To<ClientExeCommand>();
			Bind<IDiskPartCommandExe>().To<DiskPartCommandExe>();
			Bind<ISplashExeCommand>().To<SplashExeCommand>();
			Bind<IAppVExeCommand>().To<AppVExeCommand>();
			Bind<ICompressionManager>().To<CompressionManager>();
			Bind<ILouCompressionManager>().To<LouCompressionManager>();
			Bind<IRegFileManager>().To<RegFileManager>();
			Bind<ILbrV1FileManager>().To<LbrV1FileManager>();
			Bind<ILbrV2FileManager>().To<LbrV2FileManager>();
			Bind<IRegistryFileManager>().To<RegistryFileManager>();
			Bind<IServiceManager>().To<ServiceManager>();
			// Written with its namespace prefix so it binds the Log class from the Logging
			// namespace.
			Bind<ILog>().To<Logging.Log>();
			Bind<IWinFileSystem>().To<WinFileSystem>();
			Bind<IWinDirectory>().To<WinDirectory>();
			Bind<IWinFile>().To<WinFile>();
			Bind<IWinPath>().To<WinPath>();
			Bind<IWin32FileManager>().To<Win32FileManager>();
			Bind<IFileManager>().To<FileManager>();
			Bind<IDirectoryManager>().To<DirectoryManager>();
			Bind<ISessionCounter>().To<SessionCounter>();
			Bind<IProcessTerminator>().To<ProcessTerminator>();
			Bind<IFileUnlocker>().To<FileUnlocker>();
			Bind<IJunctionPoint>().To<JunctionPoint>();
			Bind<IRegistryManager>().To<RegistryManager>();
			Bind<IRegistryManagerNative>().To<RegistryManagerNative>();
			Bind<IRegistryPermsManager>().To<RegistryPermsManager>();
			Bind<IWmiManager>().To<WmiManager>();
			Bind<IComputerInfo>().To<ComputerInfo>();
			// Transient scope means each ActiveDirectoryManager resolution can receive a different
			// config instance.
			Bind<IActiveDirectoryManager>().To<ActiveDirectoryManager>();
			// Resolving the config yields a new object each time, carrying only whatever values
			// that object sets for itself.
			Bind<IActiveDirectoryManagerConfig>().To<ActiveDirectoryManagerConfig>();
			// Bound like any other service. Its use as an interceptor depends on the interception
			// registration, not on this binding.
			Bind<ILogInterceptor>().To<LogInterceptor>(); 
			Bind<ILogDebuggingInfo>().To<LogDebuggingInfo>();
			Bind<IDetectSystemShutdown>().To<DetectSystemShutdown>();
			Bind<IChainLoadManager>().To<ChainLoadManager>();
			Bind<IChainLoadWatcher>().To<ChainLoadWatcher>();
			Bind<IHashManager>().To<HashManager>();
			Bind<IFipsCompliantHashAlgorithmProvider>().To<FipsCompliantHashAlgorithmProvider>();
			Bind<ICommandLineArgsManager>().To<CommandLineArgsManager>();
			Bind<ICommandLineManager>().To<CommandLineManager>();
			Bind<IEnvironmentVariableTranslator>().To<EnvironmentVariableTranslator>();
			Bind<IGuidProvider>().To<GuidProvider>();
			Bind<IDateTimeNowProvider>().To<DateTimeNowProvider>();
			Bind<IAssemblyLocationProvider>().To<AssemblyLocationProvider>();
			Bind<IFilesystemSearch>().To<FilesystemSearch>();
			Bind<IDiagnosticManager>().To<DiagnosticManager>();
			Bind<IBrisatecUserAppXml>().To<BrisatecUserAppXml>();
			Bind<IDirectoryServicesUtil>().To<DirectoryServicesUtil>();
			Bind<IMachineDirectoryServices>().To<MachineDirectoryServices>();
			Bind<IDomainDirectoryServices>().To<DomainDirectoryServices>();
			Bind<ILocalSecurityAuthority>().To<LocalSecurityAuthority>();
			// The only singleton: every consumer resolved from this kernel shares one checker
			// instance for the kernel's lifetime.
			Bind<INetworkConnectivityChecker>().To<NetworkConnectivityChecker>().InSingletonScope();
			// Transient like the rest, so each consumer gets its own configuration manager.
			Bind<IRegistryConfigurationManager>().To<RegistryConfigurationManager>();
		}
		#endregion
	}
}
