using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.FlexApp.IoC
{
    /// <summary>
    /// The FlexApp module and its managers. Programs that load this module bind the settings, log
    /// manager and the Framework and Common services themselves.
    /// </summary>
    public class NinjectSetup : NinjectModule
    {
        public override void Load()
        {
            Bind<IFlexAppDiaModule_Latest>().To<FlexAppDiaModule_Latest>();
            Bind<IEnvironmentSettingManager>().To<EnvironmentSettingManager>();
            Bind<IPackageManager>().To<PackageManager>();
            Bind<IPrintManager>().To<PrintManager>();
            Bind<ILockManager>().To<LockManager>();
            Bind<IShadowManager>().To<ShadowManager>();
            Bind<IVhdManager>().To<VhdManager>();
            Bind<IReplayManager>().To<ReplayManager>();
            Bind<IUserTokenManager>().To<UserTokenManager>();
            Bind<IFileAssociationManager>().To<FileAssociationManager>();
        }
    }
}
