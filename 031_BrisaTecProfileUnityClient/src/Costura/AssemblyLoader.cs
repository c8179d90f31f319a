/*
 * Resolves assemblies the runtime cannot find by loading copies embedded as manifest resources in
 * the executing assembly. Attach hooks ResolveAssembly into the current AppDomain's
 * AssemblyResolve event. A request first returns an already loaded assembly with the same simple
 * name and culture. Otherwise it maps the lowercased name to a resource, inflates the resource if
 * its name ends in .zip, and loads the assembly from the bytes. Names that resolve to nothing are
 * kept in nullCache, so repeat requests return null at once; all three dictionaries are static and
 * shared by every resolve call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Full requested names that could not be resolved. Once a name is added, ResolveAssembly
        /// returns null for it without scanning loaded assemblies or resources again, and the
        /// Retargetable fallback is not retried.
        /// </summary>
        static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a lowercased simple name, or a culture name plus '.' plus the simple name for
        /// satellite assemblies, to the manifest resource that holds it.
        /// </summary>
        static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as assemblyNames, but for symbol files. The static constructor adds
        /// no entries, so ReadFromEmbeddedResources loads assemblies without symbols.
        /// </summary>
        static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            assemblyNames.Add("brisatec.profileunity.client.common", "costura.brisatec.profileunity.client.common.dll.zip");
            assemblyNames.Add("brisatec.profileunity.client.framework", "costura.brisatec.profileunity.client.framework.dll.zip");
            assemblyNames.Add("ninject", "costura.ninject.dll.zip");
            assemblyNames.Add("ninject.extensions.interception", "costura.ninject.extensions.interception.dll.zip");
        }

        static string CultureToString(CultureInfo culture)
        {
            // A null culture maps to the empty string, which is the invariant culture's name, so
            // neutral and culture-less names compare equal.
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var loadedAssemblies = currentDomain.GetAssemblies();

            // Only simple name and culture are compared, ignoring case; version and public key are
            // ignored, so the first loaded assembly with a matching name wins even if its version
            // differs.
            foreach (var assembly in loadedAssemblies)
            {
                var assemblyName = assembly.GetName();

                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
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

            // A Read that returns 0 marks the end of the source, and each chunk is written with
            // the count actually read.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            // Resources ending in .zip hold raw deflate data, which is inflated fully into memory;
            // the position is reset to 0 so the caller reads from the start. The resource and
            // deflate streams are disposed here, and the caller owns the returned MemoryStream.
            if (fullname.EndsWith(".zip"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var zip = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var ms = new MemoryStream();
                    CopyTo(zip, ms);
                    ms.Position = 0;

                    return ms;
                }
            }

            // need to use executing assembly here, otherwise the manifeset resource will not be found
            return executingAssembly.GetManifestResourceStream(fullname);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            // The buffer is sized from stream.Length, so the stream must support Length, as the
            // MemoryStream from the .zip path does.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Example: a request for 'Foo.Bar' with a neutral culture gives the key 'foo.bar';
            // with culture de-DE it gives 'de-DE.foo.bar', where the culture part keeps its case.
            var requestedName = requestedAssemblyName.Name.ToLowerInvariant();
            var fullname = requestedName;
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                fullname = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, requestedName);
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, fullname))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }

            // Symbols are looked up under the same key, and when found the assembly is loaded
            // together with them.
            using (var stream = LoadStream(symbolNames, fullname))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(string assemblyName)
        {
            // The cache is keyed by the full requested string, so the same simple name requested
            // with another version or culture is tried again.
            if (nullCache.ContainsKey(assemblyName))
            {
                return null;
            }

            var requestedAssemblyName = new AssemblyName(assemblyName);
            // An assembly already in the domain is preferred, so a second copy is not loaded from
            // resources.
            var existing = ReadExistingAssembly(requestedAssemblyName);

            if (existing != null)
            {
                return existing;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (assembly == null)
            {
                // The name is cached before the fallback, so the Retargetable load below is
                // attempted only on the first failed request for this name.
                nullCache.Add(assemblyName, true);

                // The comparison is exact equality, so the fallback applies only when Retargetable
                // is the sole flag set; the normal loader is then asked and can throw if it also
                // fails.
                if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        public static void Attach()
        {
            var currentDomain = AppDomain.CurrentDomain;
            // Each call adds another handler. The handler must be attached before the runtime
            // first needs an embedded assembly, or that load fails without the handler being
            // asked.
            currentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs e)
            {
                return ResolveAssembly(e.Name);
            };
        }
    }
}
