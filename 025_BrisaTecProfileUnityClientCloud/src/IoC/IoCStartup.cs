/*
 * Builds a Ninject kernel with extension loading turned off, registering the shared framework and
 * common modules first. It then applies this assembly's own NinjectSetup.Load, which adds the
 * settings bindings on top of those modules.
 */
using BrisaTec.ProfileUnity.Client.Common.Credential.AmazonS3;
using BrisaTec.ProfileUnity.Client.Common.Credential.Azure;
using BrisaTec.ProfileUnity.Client.Common.Credential.Google;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject;
using Ninject.Modules;
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Cloud.IoC
{
   internal static class IoCStartup
   {
      public static IKernel Startup()
      {
         List<INinjectModule> modules = new List<INinjectModule>
         {
            new BrisaTec.ProfileUnity.Client.Framework.IoC.NinjectSetup(),
            new BrisaTec.ProfileUnity.Client.Common.IoC.NinjectSetup()
         };

         // The modules go into the constructor, so their bindings exist before the local Load call
         // adds more.
         IKernel kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, modules.ToArray());
         new NinjectSetup().Load(kernel);
         return kernel;
      }
   }
}
