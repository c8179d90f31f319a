/*
 * Ninject module that binds ILogManager to MockLogManager, so log calls through resolved
 * components are discarded.
 */
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.LouZip.IoC
{
    public class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            Bind<ILogManager>().To<MockLogManager>();
        }
    }
}
