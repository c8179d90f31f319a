/*
 * Registers the client's interface-to-implementation mappings with Ninject when the module is
 * loaded into a kernel. Bindings with no scope are transient, so each resolution builds a new
 * object, while those marked InSingletonScope are built once per kernel and shared. Credential,
 * configuration and file-system objects are produced by provider classes rather than constructed
 * directly, and consumers such as the credentials-file reader receive them through constructor
 * injection.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Common.Files;
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Common.Module;
using BrisaTec.ProfileUnity.Client.Common.Services;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Common.Services.CmdService;
using BrisaTec.ProfileUnity.Client.Common.Services.BrisatecContainerService;
using BrisaTec.ProfileUnity.Client.Common.Tools;
using BrisaTec.Sys.Io.Cloud.AmazonS3;
using BrisaTec.Sys.Io.Cloud.Azure;
using BrisaTec.Sys.Io.Cloud.Cloud;
using BrisaTec.Sys.Io.Cloud.Google;
using Ninject.Modules;
namespace BrisaTec.ProfileUnity.Client.Common.IoC
{
    public class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            // default bindings
            Bind<INodesXmlSerializer>().To<NodesXmlSerializer>();
            Bind<INodesXmlV1Serializer>().To<NodesXmlV1Serializer>();
            Bind<INodesXmlV2Serializer>().To<NodesXmlV2Serializer>();
            Bind<INodesXmlV3Serializer>().To<NodesXmlV3Serializer>();
            Bind<IClientSettingsManager>().To<ClientSettingsManager>();
            Bind<IBrisatecContainerServiceWebClient>().To<BrisatecContainerServiceWebClient>();
            Bind<IBrisatecContainerService>().To<BrisatecContainerService>();
            Bind<IProuNetClientService>().To<ProuNetClientService>();
            Bind<IProuNetCmdService>().To<ProuNetCmdService>();
            Bind<IPhotonAgentService>().To<PhotonAgentService>();
            Bind<IBrisatecUserAppService>().To<BrisatecUserAppService>();
            Bind<ILicenseServiceManager>().To<LicenseServiceManager>();
            Bind<IVirtFsServiceDllConfig>().To<VirtFsServiceDllConfig>();
            Bind<IBrisaTecProfileUnityClientServiceExeCreds>().To<BrisaTecProfileUnityClientServiceExeCreds>();
            Bind<IFlexAppDirManager>().To<FlexAppDirManager>();
            Bind<IFlexAppDiaShortcutManager>().To<FlexAppDiaShortcutManager>();
            Bind<IValidTargetsFile>().To<ValidTargetsFile>();
            Bind<IValidTargetsFileManager>().To<ValidTargetsFileManager>();
            Bind<ISecondaryPath>().To<SecondaryPath>();

            // credentials
            Bind<S3Credential>().ToProvider<S3CredentialProvider>().InSingletonScope();
            Bind<S3Configuration>().ToProvider<S3ConfigurationProvider>().InSingletonScope();
            Bind<AzureCredential>().ToProvider<AzureCredentialProvider>().InSingletonScope();
            Bind<AzureSecondaryCredential>().ToProvider<AzureSecondaryCredentialProvider>().InSingletonScope();
            Bind<AzureConfiguration>().ToProvider<AzureConfigurationProvider>().InSingletonScope();
            Bind<GoogleCredential>().ToProvider<GoogleCredentialProvider>().InSingletonScope();
            Bind<GoogleConfiguration>().ToProvider<GoogleConfigurationProvider>().InSingletonScope();

            // credential file managers
            Bind<IS3CredentialFileManager>().To<S3CredentialFileManager>().InSingletonScope();
            Bind<IAzureCredentialFileManager>().To<AzureCredentialFileManager>().InSingletonScope();
            Bind<IGoogleCredentialFileManager>().To<GoogleCredentialFileManager>().InSingletonScope();
            Bind<ICloudCredentialFileManager>().To<CloudCredentialFileManager>().InSingletonScope();
            Bind<ICloudFileSystemLwCloud>().ToProvider<CloudFileSystemLwCloudProvider>().InSingletonScope();
            // The read-only and read-write file systems are transient and built by their providers
            // on every injection. ICloudFileSystem and the LwCloud file system, by contrast, are
            // shared singletons.
            Bind<ICloudFileSystemReadOnly>().ToProvider<CloudFileSystemReadOnlyProvider>();
            Bind<ICloudFileSystemReadWrite>().ToProvider<CloudFileSystemReadWriteProvider>();
            Bind<ICloudFileSystem>().ToProvider<CloudFileSystemProvider>().InSingletonScope();

            // tools
            Bind<IShortcutExe>().To<ShortcutExe>();
            Bind<IShortcutCleanupExe>().To<ShortcutCleanupExe>();
            Bind<IBrivoTraExe>().To<BrivoTraExe>();
            Bind<IConfigureExe>().To<ConfigureExe>();
            Bind<IPinnerExe>().To<PinnerExe>();
            Bind<IFlusherExe>().To<FlusherExe>();
            Bind<IRunOnceExe>().To<RunOnceExe>();
            Bind<IFlexAppExe>().To<FlexAppExe>();
        }
    }
}
