/*
 * Resolves a fixed set of library assemblies by their exact full name, loading each one from raw
 * bytes held in the project's resources, and times that work with one shared stopwatch. The
 * resolver method has the signature of an AppDomain.AssemblyResolve handler and returns null for
 * any name it does not list. Add and the resolver both start and stop the same stopwatch, so its
 * elapsed time sums every interval they bracket.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using BrisaTec.ProfileUnity.Client.Framework.Properties;

namespace BrisaTec.ProfileUnity.Client.Framework.IoC
{
    public static class EmbeddedDllResolver
    {
        /// <summary>
        /// Shared by every call. Stopwatch.Start resumes rather than resets, so Elapsed holds the
        /// total of all timed intervals.
        /// </summary>
        public static readonly Stopwatch Stopwatch2 = new Stopwatch();

        /// <summary>
        /// Starts and then immediately stops the stopwatch, adding only a near-zero interval to its
        /// total.
        /// </summary>
        public static void Add()
        {
            Stopwatch2.Start();
            Stopwatch2.Stop();
        }

        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Stopwatch2.Start();
            Assembly assembly;
            // Matching uses the full display name, so a request that differs in version, culture
            // or public key token falls to the default case and gets null.
            switch (args.Name)
            {
                case "Castle.Core, Version=3.0.0.0, Culture=neutral, PublicKeyToken=407dd0808d44fbdc":
                    // Assembly.Load(byte[]) builds the assembly from the resource image rather
                    // than from a file path.
                    assembly = Assembly.Load(Resources.Castle_Core);
                    break;
                case "log4net, Version=1.2.11.0, Culture=neutral, PublicKeyToken=669e0ddf0bb1aa2a":
                    assembly = Assembly.Load(Resources.log4net);
                    break;
                case "Ninject, Version=3.0.0.0, Culture=neutral, PublicKeyToken=c7192dc5380945e7":
                    assembly = Assembly.Load(Resources.Ninject);
                    break;
                case "Ninject.Extensions.Interception, Version=3.0.0.0, Culture=neutral, PublicKeyToken=c7192dc5380945e7":
                    assembly = Assembly.Load(Resources.Ninject_Extensions_Interception);
                    break;
                case "Ninject.Extensions.Interception.DynamicProxy, Version=3.0.0.0, Culture=neutral, PublicKeyToken=c7192dc5380945e7":
                    assembly = Assembly.Load(Resources.Ninject_Extensions_Interception_DynamicProxy);
                    break;
                case "Ninject.Extensions.NamedScope, Version=3.0.0.0, Culture=neutral, PublicKeyToken=c7192dc5380945e7":
                    assembly = Assembly.Load(Resources.Ninject_Extensions_NamedScope);
                    break;
                case "SevenZipSharp, Version=0.64.3890.29348, Culture=neutral, PublicKeyToken=20de82c62b055c88":
                    assembly = Assembly.Load(Resources.SevenZipSharp);
                    break;
                case "AutoMapper, Version=1.1.0.188, Culture=neutral, PublicKeyToken=be96cd2c38ef1005":
                    assembly = Assembly.Load(Resources.AutoMapper);
                    break;
                default:
                    assembly = null;
                    break;
            }
            // Every case breaks to this point, so the stopwatch stops on both hits and misses.
            Stopwatch2.Stop();
            return assembly;
        }
    }
}
