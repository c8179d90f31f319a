/*
 * Resolves assemblies the runtime cannot locate by loading them from manifest resources of the
 * executing assembly. Attach hooks ResolveAssembly into AppDomain.AssemblyResolve. Each request
 * first checks a cache of names that failed before, then reuses an already-loaded assembly with
 * the same name and culture. Next it maps the lowercase name to a resource, inflating ".zip"
 * resources, and loads it together with symbols when a symbol resource is listed. Names that still
 * cannot be found are recorded so later requests return null at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Costura
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    static class AssemblyLoader
    {
        static readonly object nullCacheLock = new object();
        /// <summary>
        /// Records names that could not be resolved. Every access happens under nullCacheLock,
        /// because AssemblyResolve can fire on several threads. Only key presence is checked; the
        /// stored value is always true.
        /// </summary>
        static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Keys are lowercase simple names, prefixed with "culture." for satellite assemblies;
        /// values are manifest resource names.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same key form as assemblyNames but for symbol resources; a missing key means
        /// the assembly loads without symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static string CultureToString(System.Globalization.CultureInfo culture)
        {
            // Null and the invariant culture both yield an empty string, so the two compare as
            // equal.
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        /// <summary>
        /// Returns the first loaded assembly whose simple name and culture match
        /// case-insensitively. Version and public key are not compared, so a request for another
        /// version receives the one already loaded.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var loadedAssemblies = currentDomain.GetAssemblies();

            foreach (var assembly in loadedAssemblies)
            {
                var assemblyName = assembly.GetName();
                var cultureMatches = string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase);
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) && cultureMatches)
                {
                    return assembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            // Read returns 0 only at the end of the source; each pass writes just the bytes
            // actually read.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            // Resources ending in ".zip" are deflate streams. They are inflated fully into memory,
            // which gives ReadStream a seekable stream with a known Length.
            if (fullname.EndsWith(".zip"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    // The stream is rewound so reading starts at the first inflated byte. The
                    // resource and deflate streams are disposed on return; the memory stream
                    // belongs to the caller.
                    memStream.Position = 0;

                    return memStream;
                }
            }

            // Other resources are returned as stored; the result is null when no resource has that
            // name.
            return executingAssembly.GetManifestResourceStream(fullname);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            // An unmapped name yields null, which callers treat as "not embedded".
            if (resourceNames.TryGetValue(name, out var resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            // The buffer is sized from stream.Length, so the stream must support Length, as the
            // MemoryStream from LoadStream does.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // For example, a neutral-culture request for "Ninject" gives the key "ninject", which
            // maps to "costura.ninject.dll.zip". A request with culture "de" gives "de.ninject",
            // which has no entry.
            var name = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = requestedAssemblyName.CultureInfo.Name + "." + name;
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }

            // Symbols are optional; they are looked up under the same key only after the assembly
            // bytes were found.
            using (var stream = LoadStream(symbolNames, name))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                // A name that failed before returns null immediately, without rescanning loaded
                // assemblies or resources.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly != null)
            {
                return assembly;
            }

            lock (nullCacheLock)
            {
                // The name is cached before the retargetable attempt, so a later request for the
                // same name returns null without trying Assembly.Load again.
                nullCache[e.Name] = true;
            }

            // This is an exact equality test, so a name carrying Retargetable combined with any
            // other flag skips this load and gets null.
            if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
            {
                return Assembly.Load(requestedAssemblyName);
            }

            return null;
        }

        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        static AssemblyLoader()
        {
            // Keys are lowercase to match the ToLowerInvariant lookup in
            // ReadFromEmbeddedResources.
            assemblyNames.Add("automapper", "costura.automapper.dll.zip");
            assemblyNames.Add("awssdk.core", "costura.awssdk.core.dll.zip");
            assemblyNames.Add("awssdk.s3", "costura.awssdk.s3.dll.zip");
            assemblyNames.Add("castle.core", "costura.castle.core.dll.zip");
            assemblyNames.Add("discutils", "costura.discutils.dll.zip");
            assemblyNames.Add("google.api.gax", "costura.google.api.gax.dll.zip");
            assemblyNames.Add("google.api.gax.rest", "costura.google.api.gax.rest.dll.zip");
            assemblyNames.Add("google.apis.auth", "costura.google.apis.auth.dll.zip");
            assemblyNames.Add("google.apis.core", "costura.google.apis.core.dll.zip");
            assemblyNames.Add("google.apis", "costura.google.apis.dll.zip");
            assemblyNames.Add("google.apis.storage.v1", "costura.google.apis.storage.v1.dll.zip");
            assemblyNames.Add("google.cloud.storage.v1", "costura.google.cloud.storage.v1.dll.zip");
            assemblyNames.Add("log4net", "costura.log4net.dll.zip");
            // This entry's resource is named ".exe.zip"; it is inflated and loaded the same way as
            // the ".dll.zip" entries.
            assemblyNames.Add("lw-cloud-io", "costura.lw-cloud-io.exe.zip");
            assemblyNames.Add("brisatec.profileunity.client.common", "costura.brisatec.profileunity.client.common.dll.zip");
            assemblyNames.Add("brisatec.profileunity.client.framework", "costura.brisatec.profileunity.client.framework.dll.zip");
            assemblyNames.Add("microsoft.azure.keyvault.core", "costura.microsoft.azure.keyvault.core.dll.zip");
            assemblyNames.Add("microsoft.windowsazure.storage", "costura.microsoft.windowsazure.storage.dll.zip");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.zip");
            assemblyNames.Add("ninject", "costura.ninject.dll.zip");
            assemblyNames.Add("ninject.extensions.interception", "costura.ninject.extensions.interception.dll.zip");
            assemblyNames.Add("ninject.extensions.interception.dynamicproxy", "costura.ninject.extensions.interception.dynamicproxy.dll.zip");
            assemblyNames.Add("sevenzipsharp", "costura.sevenzipsharp.dll.zip");
            assemblyNames.Add("system.interactive.async", "costura.system.interactive.async.dll.zip");
            assemblyNames.Add("system.management.automation", "costura.system.management.automation.dll.zip");
            assemblyNames.Add("system.net.http", "costura.system.net.http.dll.zip");
            assemblyNames.Add("vestris.resourcelib", "costura.vestris.resourcelib.dll.zip");
        }

        public static void Attach()
        {
            // Must run before any embedded assembly is first needed. The handler is called only
            // after the runtime's normal probing has failed.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
