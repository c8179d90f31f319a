/*
 * Builds the Ninject kernel, resolves IDiagnostic from it and runs it with the command-line
 * arguments, returning 0 when no exception escapes.
 */
using System;
using Ninject;
using BrisaTec.ProfileUnity.Client.Diagnostic.IoC;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    class Main
    {
        static IKernel _kernel;

        internal static int Run(string[] args)
        {
            try
            {
                _kernel = IoCStartup.Startup();
                var diagnostic = _kernel.Get<IDiagnostic>();

                diagnostic.Run(args);

                return (0);
            }
            catch (Exception ex)
            {
                // On failure the exception is printed, then ReadLine blocks for input before it is
                // rethrown.
                Console.WriteLine(ex);

                Console.ReadLine();

                throw ex;
            }
        }
    }
}
