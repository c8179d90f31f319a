using System;
using BrisaTec.ProfileUnity.Client.FlexApp.Systray.IoC;

namespace BrisaTec.ProfileUnity.Client.FlexApp.Systray
{
    /// <summary>
    /// The tray app's container holder: its window (not in the first commit) started it, and the
    /// data access classes read ServiceProvider.
    /// </summary>
    public static class App
    {
        public static IServiceProvider ServiceProvider { get; private set; }

        public static void Startup()
        {
            ServiceProvider = IoCStartup.Startup();
        }
    }
}
