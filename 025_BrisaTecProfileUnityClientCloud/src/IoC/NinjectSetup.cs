/*
 * Registers SettingsManager as the implementation behind the settings interfaces in the given
 * kernel, each binding in singleton scope.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using Ninject;

namespace BrisaTec.ProfileUnity.Client.Cloud.IoC
{
   public partial class NinjectSetup
   {
      public void Load(IKernel kernel)
      {
         kernel.Bind<ISettingsManager>().To<SettingsManager>().InSingletonScope();
         // A multi-interface binding, so IS3Settings, IGoogleSettings and IAzureSettings resolve
         // to one shared instance.
         kernel.Bind<IS3Settings, IGoogleSettings, IAzureSettings>().To<SettingsManager>().InSingletonScope();
      }
   }
}
