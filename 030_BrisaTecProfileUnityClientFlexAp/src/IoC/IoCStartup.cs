/*
 * Builds the application's dependency container. It first seeds an Autofac builder with the
 * Microsoft logging services. It then maps each interface used by the systray and the shared
 * framework to a concrete type, and adds factory registrations that derive cloud file systems,
 * credentials and configurations from the credential file managers. Unless a registration is
 * marked SingleInstance, Autofac creates a new instance on every resolve. The built container is
 * wrapped in an AutofacServiceProvider, so code written against IServiceProvider, such as
 * GetService calls, resolves from it.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using System;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Google;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Win;
using BrisaTec.ProfileUnity.Client.Common;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Common.Files;
using BrisaTec.ProfileUnity.Client.Framework.Common.Vhd.Vhd2;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Management;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.FlexApp.Systray.IoC
{
    internal static class IoCStartup
    {
        /// <summary>
        /// Each call builds a separate container, so SingleInstance objects are shared only among
        /// services resolved from the same returned provider.
        /// </summary>
        public static AutofacServiceProvider Startup()
        {
            var services = new ServiceCollection();
            services.AddLogging();

            var builder = new ContainerBuilder();
            // Copies the AddLogging registrations, such as ILoggerFactory and ILogger<T>, into
            // Autofac so types that need them can be constructed.
            builder.Populate(services);

            //BrisatecCommon
            builder.RegisterType<Utilities.LogManagerShim>().As<ILogManager>();
            builder.RegisterType<EnvironmentSettingManager>().As<IEnvironmentSettingManager>();
            builder.RegisterType<PackageManager>().As<IPackageManager>();
            builder.RegisterType<PrintManager>().As<IPrintManager>();
            builder.RegisterType<LockManager>().As<ILockManager>();
            builder.RegisterType<ShadowManager>().As<IShadowManager>();
            builder.RegisterType<VhdManager>().As<IVhdManager>();
            builder.RegisterType<ReplayManager>().As<IReplayManager>();
            builder.RegisterType<UserTokenManager>().As<IUserTokenManager>();
            // FlexAppObjectRepository looks this interface up with GetService; from a provider
            // without this registration that lookup gives null, and the repository's package
            // queries come back empty.
            builder.RegisterType<FlexAppDiaModule_Latest>().As<IFlexAppDiaModule_Latest>();

            //BRISATEC Framework
            builder.RegisterType<RegistryConfigurationManager>().As<IRegistryConfigurationManager>();
            builder.RegisterType<AppPaths>().As<IAppPaths>();
            builder.RegisterType<FlexAppDiaShortcutManager>().As<IFlexAppDiaShortcutManager>();
            builder.RegisterType<ProuNetClientService>().As<IProuNetClientService>();
            builder.RegisterType<BrisatecContainerService>().As<IBrisatecContainerService>();
            builder.RegisterType<PhotonAgentService>().As<IPhotonAgentService>();
            builder.RegisterType<BrisatecContainerServiceWebClient>().As<IBrisatecContainerServiceWebClient>();
            builder.RegisterType<ServiceManager>().As<IServiceManager>();
            builder.RegisterType<FilesystemSearch>().As<IFilesystemSearch>();
            builder.RegisterType<ShortcutExe>().As<IShortcutExe>();
            builder.RegisterType<ValidTargetsFileManager>().As<IValidTargetsFileManager>();
            builder.RegisterType<CommandLineManager>().As<ICommandLineManager>();
            builder.RegisterType<ValidTargetsFile>().As<IValidTargetsFile>();
            builder.RegisterType<Framework.Sys.Info.ComputerInfo>().As<Framework.Sys.Info.IComputerInfo>();
            builder.RegisterType<RegistryManager>().As<IRegistryManager>();
            builder.RegisterType<WmiManager>().As<IWmiManager>();
            builder.RegisterType<EnvironmentSettingManager>().As<IEnvironmentSettingManager>();
            builder.RegisterType<RegistryManager>().As<IRegistryManager>();
            builder.RegisterType<Log>().As<BrisaTec.Sys.Io.Cloud.ILog>();
            builder.RegisterType<EnvironmentVariableTranslator>().As<Framework.Sys.IEnvironmentVariableTranslator>();
            builder.RegisterType<AutofacServiceProvider>().As<IServiceProvider>();
            builder.RegisterType<HashManager>().As<IHashManager>();
            builder.RegisterType<SecondaryPath>().As<ISecondaryPath>();
            builder.RegisterType<JunctionPoint>().As<IJunctionPoint>();
            // This registration is transient, so each IAppPathSettings resolve creates a new
            // SettingsManager, separate from the single shared instance registered below for the
            // S3, Google and Azure settings interfaces.
            builder.RegisterType<SettingsManager>().As<IAppPathSettings>();
            builder.RegisterType<EnvironmentVariableTranslator>().As<Framework.Sys.IEnvironmentVariableTranslator>();
            builder.RegisterType<FipsCompliantHashAlgorithmProvider>().As<IFipsCompliantHashAlgorithmProvider>();
            builder.RegisterType<PlayerExeCommand>().As<IPlayerExeCommand>();
            builder.RegisterType<VhdExeCommand>().As<IVhdExeCommand>();
            builder.RegisterType<VhdExeCommandV3>().As<IVhdExeCommandV3>();
            builder.RegisterType<BrisatecUserAppXml>().As<IBrisatecUserAppXml>();
            builder.RegisterType<LwChildVhdExeCommand>().As<ILwChildVhdExeCommand>();
            builder.RegisterType<VhdExeCommandV2>().As<IVhdExeCommandV2>();
            builder.RegisterType<DiskPart>().As<IDiskPart>();
            builder.RegisterType<DiskPartMui>().As<IDiskPartMui>();
            builder.RegisterType<ResourceReader>().As<IResourceReader>();
            builder.RegisterType<FileAssociationManager>().As<IFileAssociationManager>();
            builder.RegisterType<TriggerExeCommand>().As<ITriggerExeCommand>();
            builder.RegisterType<FlexAppDirManager>().As<IFlexAppDirManager>();

            //Spread throughout, Cloud, Windows, etc.
            builder.RegisterType<SettingsManager>()
                .As<IS3Settings, IGoogleSettings, IAzureSettings>()
                .SingleInstance();
            // The three provider-specific credential managers are singletons, so every consumer,
            // including the factories below, shares one instance of each; the combined
            // CloudCredentialFileManager registered after them is created anew per resolve.
            builder.RegisterType<S3CredentialFileManager>().As<IS3CredentialFileManager>().SingleInstance();
            builder.RegisterType<AzureCredentialFileManager>().As<IAzureCredentialFileManager>().SingleInstance();
            builder.RegisterType<GoogleCredentialFileManager>().As<IGoogleCredentialFileManager>().SingleInstance();
            builder.RegisterType<CloudCredentialFileManager>().As<ICloudCredentialFileManager>();
            builder.RegisterType<WinFileSystem>().As<IWinFileSystem>();
            builder.RegisterType<WinDirectory>().As<IWinDirectory>();
            builder.RegisterType<WinFile>().As<IWinFile>();
            builder.RegisterType<WinPath>().As<IWinPath>();
            // Runs on every resolve, asking the credential manager again each time. The primary
            // file system is built from GetReadOnly(true). When the GetReadOnly(false) credentials
            // pass ValidAzureCreds, the primary is wrapped in CloudFileSystemFailToSecondary
            // together with a file system built from those secondary credentials. Otherwise the
            // primary is returned on its own.
            builder.Register<ICloudFileSystemReadOnly>(c =>
            {
                var ncm = c.Resolve<ICloudCredentialFileManager>();
                var log = c.Resolve<BrisaTec.Sys.Io.Cloud.ILog>();
                var logman = c.Resolve<ILogManager>();
                var creds = ncm.GetReadOnly(true);
                var creds2 = ncm.GetReadOnly(false);
                var cfsPrimary = CloudFileSystemProvider.BuildPunc(creds, log);
                if (creds2.ValidAzureCreds())
                {
                    var cfsSecondary = creds2.ValidAzureCreds() ? CloudFileSystemProvider.BuildPunc(creds2, log) : null;
                    return new CloudFileSystemFailToSecondary(cfsPrimary, cfsSecondary, logman);
                }

                return cfsPrimary;
            }).As<ICloudFileSystemReadOnly>();
            // The ICloudFileSystemLwCloud file system is built from the credentials returned by
            // GetLw, not from either read-only set.
            builder.Register(c =>
            {
                var ncm = c.Resolve<ICloudCredentialFileManager>();
                var log = c.Resolve<BrisaTec.Sys.Io.Cloud.ILog>();
                var creds = ncm.GetReadOnly(true);
                var creds2 = ncm.GetReadOnly(false);
                CloudFileSystemProvider.BuildPunc(creds, log);
                var cfsWrite = CloudFileSystemProvider.BuildPunc(ncm.GetLw(), log);
                return cfsWrite;
            }).As<ICloudFileSystemLwCloud>();
            // GetCredential(true) here and GetCredential(false) in the next factory pick the two
            // Azure credential sets that resolve as AzureCredential and AzureSecondaryCredential.
            builder.Register(c =>
            {
                var ncm = c.Resolve<IAzureCredentialFileManager>();
                var result = ncm.GetCredential(true);
                return result;
            }).As<AzureCredential>();
            // The secondary credential is copied field by field into an AzureSecondaryCredential
            // so it can be resolved as its own type; if GetCredential returns null, the object is
            // still created with all four fields null.
            builder.Register(c =>
            {
                var ncm = c.Resolve<IAzureCredentialFileManager>();
                var result = ncm.GetCredential(false);
                var cred = new AzureSecondaryCredential
                {
                    AccountName = result?.AccountName,
                    AccountKey = result?.AccountKey,
                    AzureSasUri = result?.AzureSasUri,
                    DefaultContainer = result?.DefaultContainer
                };
                return cred;
            }).As<AzureSecondaryCredential>();
            // Azure configuration is taken from the true side only; no secondary configuration is
            // registered.
            builder.Register(c =>
            {
                var ncm = c.Resolve<IAzureCredentialFileManager>();
                var result = ncm.GetConfiguration(true);
                return result;
            }).As<AzureConfiguration>();
            // The Google and S3 managers take no argument here, so each yields a single credential
            // per resolve.
            builder.Register(c =>
            {
                var ncm = c.Resolve<IGoogleCredentialFileManager>();
                var result = ncm.GetCredential();
                return result;
            }).As<GoogleCredential>();
            builder.Register(c =>
            {
                var ncm = c.Resolve<IS3CredentialFileManager>();
                var result = ncm.GetCredential();
                return result;
            }).As<S3Credential>();
            // The S3 configuration is read through the same singleton S3 manager as the S3
            // credential.
            builder.Register(c =>
            {
                var ncm = c.Resolve<IS3CredentialFileManager>();
                var result = ncm.GetConfiguration();
                return result;
            }).As<S3Configuration>();

            builder.Populate(services);

            // Build fixes the registrations. The returned provider owns the container, so
            // disposing it also disposes the container and its singletons.
            var sp = new AutofacServiceProvider(builder.Build());
            return sp;
        }
    }
}
