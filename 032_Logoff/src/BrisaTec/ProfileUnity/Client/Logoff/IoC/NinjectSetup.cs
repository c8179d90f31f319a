using BrisaTec.ProfileUnity.Client.Common.OipLib.FileHandling.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.OipLib.FileHandling.Azure;
using BrisaTec.ProfileUnity.Client.Common.OipLib.FileHandling.Google;
using BrisaTec.ProfileUnity.Client.Framework.OipLib.FileHandling.Amazon;
using BrisaTec.ProfileUnity.Client.Framework.OipLib.FileHandling.Google;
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
			// Each binding has its own singleton scope, so these three interfaces can resolve to
			// separate ConfigurationManager instances, each with its own cached temporary path.
			Bind<IGoogleSettings>().To<ConfigurationManager>().InSingletonScope();
			Bind<IAzureSettings>().To<ConfigurationManager>().InSingletonScope();
			Bind<IS3Settings>().To<ConfigurationManager>().InSingletonScope();
			Bind<IAmazonS3HelperAdapter>().To<AmazonS3HelperAdapterExtended>();
			Bind<IAzureBlobHelper>().To<AzureBlobHelperExtended>();
			// The name is qualified because both the Amazon and the Google namespaces are imported
			// and either could supply it.
			Bind<IS3HelperAdapter>().To<Framework.OipLib.FileHandling.Google.S3HelperAdapter>();
		}
	}
}
