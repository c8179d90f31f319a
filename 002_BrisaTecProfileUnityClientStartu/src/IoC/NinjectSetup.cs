using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.Startup.IoC
{
	internal partial class NinjectSetup : NinjectModule
	{
	}
}
