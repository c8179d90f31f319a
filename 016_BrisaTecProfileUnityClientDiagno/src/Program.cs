/*
 * Seeds the session environment, builds the Ninject kernel, then resolves the diagnostic and runs
 * it with the raw arguments. Progress is logged at each step.
 */
using BrisaTec.ProfileUnity.Client.Diagnostic.IoC;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys;
using Ninject;
using System;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    internal class Program
    {
        /// <summary>
        /// This is kept static so the catch block can tell whether startup finished far enough to
        /// resolve a logger.
        /// </summary>
        private static IKernel _kernel;

        internal static int Main(string[] args)
        {
            try
            {
                var seeded = SessionEnvironmentSeeder.Seed();
                _kernel = IoCStartup.Startup();
                _kernel.Get<ILogManager>().WriteDebug("ninject startup complete");
                _kernel.Get<ILogManager>().WriteDebug("SessionEnvironmentSeeder : " + seeded);
                _kernel.Get<IDiagnostic>().Run(args);
                _kernel.Get<ILogManager>().WriteDebug("diagnostic.run complete");
                // Zero is returned only on success. Any failure leaves Main as an exception rather
                // than as a nonzero exit code.
                return 0;
            }
            catch (Exception ex)
            {
                // If the failure came from seeding or kernel startup, _kernel is still null and
                // nothing is logged here; the exception is still rethrown.
                if (_kernel != null)
                    _kernel.Get<ILogManager>().WriteFatal(ex.GetType().Name + " " + ex.Message + " " + ex.StackTrace);
                throw;
            }
        }
    }
}
