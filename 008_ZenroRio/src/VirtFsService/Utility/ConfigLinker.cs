using System;
using System.IO;
using System.Reflection;

namespace VirtFsService.Common.Utility
{
    public static class ConfigLinker
    {
        /// <summary>
        /// Assemblies loaded at run time (the cloud SDKs and their dependencies) are looked up beside
        /// the program, so they bind with the program's configuration.
        /// </summary>
        public static void Link()
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var path = Path.Combine(baseDir, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
        }
    }
}
