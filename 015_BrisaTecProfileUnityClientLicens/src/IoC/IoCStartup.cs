using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.License.Service.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Interception;
using BrisaTec.ProfileUnity.Client.Framework.IoC;
using Ninject;
using Ninject.Modules;

namespace BrisaTec.ProfileUnity.Client.License.Service.IoC
{
	/// <summary>
	/// main class used to initialize the ioc environment
	/// </summary>
	static class IoCStartup
	{
		/// <summary>
		/// method to initialize the ioc environment.
		/// returns the kernel instance
		/// </summary>
		/// <returns></returns>
		public static IKernel Startup()
		{
			var modules = new List<INinjectModule>();
			// Exact, case-sensitive comparison; any other log level skips the proxy module.
			if (Settings.Default.LogLevel == "Debug")
			{
				//for dependency injection logging enabled
				modules.Add(new DynamicProxyV2Module());
			}

			//for local ioc environment
			modules.Add(new LicenseNinjectSetup());

			var settings = new NinjectSettings();
			// Extensions are not auto-loaded, so only the modules listed here are active.
			settings.LoadExtensions = false;

			var kernel = new StandardKernel(settings, modules.ToArray());
			// Runs after kernel creation, so these bindings are added on top of the module
			// bindings.
			new NinjectSetup().Load(kernel);

			return kernel;
		}
	}
}
