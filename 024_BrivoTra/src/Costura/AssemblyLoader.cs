/*
 * Resolves assemblies that normal probing can't find by loading them from resources embedded in
 * the executing assembly. Attach hooks ResolveAssembly into the current AppDomain's
 * AssemblyResolve event. For each request it first returns a matching assembly that is already
 * loaded. Otherwise it looks up the lowercased, culture-prefixed name in a static map of resource
 * names, inflates the resource into memory and loads it, together with its symbols when a symbol
 * resource is mapped. Names that fail are kept in nullCache so repeat requests return null at
 * once; the static constructor fills all three maps before any call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Costura
{
    [CompilerGenerated]
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Exact display strings that failed to resolve; only the keys are read, and every value
        /// stored is true.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache;

        /// <summary>
        /// Maps a lowercase simple name, prefixed with "culture." for satellite assemblies, to a
        /// resource name; a ".zip" suffix marks deflate-compressed data.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames;

        /// <summary>
        /// Same keys as assemblyNames, but only for assemblies that ship a symbol resource; names
        /// without an entry load without symbols.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames;

        static AssemblyLoader()
        {
            nullCache = new Dictionary<string, bool>();
            assemblyNames = new Dictionary<string, string>();
            symbolNames = new Dictionary<string, string>();
            // Keys must stay lowercase, because ReadFromEmbeddedResources lowercases the requested
            // name and the default comparer is case-sensitive; a duplicate key makes Add throw
            // inside the type initializer.
            assemblyNames.Add("automapper", "costura.automapper.dll.zip");
            assemblyNames.Add("commandline", "costura.commandline.dll.zip");
            assemblyNames.Add("discutils.core", "costura.discutils.core.dll.zip");
            assemblyNames.Add("discutils.ntfs", "costura.discutils.ntfs.dll.zip");
            assemblyNames.Add("discutils.streams", "costura.discutils.streams.dll.zip");
            assemblyNames.Add("discutils.vhd", "costura.discutils.vhd.dll.zip");
            assemblyNames.Add("discutils.vhdx", "costura.discutils.vhdx.dll.zip");
            assemblyNames.Add("easynetq", "costura.easynetq.dll.zip");
            symbolNames.Add("easynetq", "costura.easynetq.pdb.zip");
            assemblyNames.Add("flexdisk.common", "costura.flexdisk.common.dll.zip");
            symbolNames.Add("flexdisk.common", "costura.flexdisk.common.pdb.zip");
            assemblyNames.Add("flexdiskmessages", "costura.flexdiskmessages.dll.zip");
            symbolNames.Add("flexdiskmessages", "costura.flexdiskmessages.pdb.zip");
            assemblyNames.Add("log4net", "costura.log4net.dll.zip");
            assemblyNames.Add("lw.public", "costura.lw.public.dll.zip");
            symbolNames.Add("lw.public", "costura.lw.public.pdb.zip");
            assemblyNames.Add("messages.broker", "costura.messages.broker.dll.zip");
            symbolNames.Add("messages.broker", "costura.messages.broker.pdb.zip");
            assemblyNames.Add("microsoft.diagnostics.tracing.eventsource", "costura.microsoft.diagnostics.tracing.eventsource.dll.zip");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.zip");
            assemblyNames.Add("ninject", "costura.ninject.dll.zip");
            assemblyNames.Add("ninject.extensions.logging", "costura.ninject.extensions.logging.dll.zip");
            assemblyNames.Add("ninject.extensions.logging.log4net", "costura.ninject.extensions.logging.log4net.dll.zip");
            assemblyNames.Add("rabbitmq.client", "costura.rabbitmq.client.dll.zip");
            symbolNames.Add("rabbitmq.client", "costura.rabbitmq.client.pdb.zip");
            assemblyNames.Add("restsharp", "costura.restsharp.dll.zip");
            assemblyNames.Add("system.buffers", "costura.system.buffers.dll.zip");
            assemblyNames.Add("system.memory", "costura.system.memory.dll.zip");
            assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll.zip");
            assemblyNames.Add("system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll.zip");
            assemblyNames.Add("system.threading.channels", "costura.system.threading.channels.dll.zip");
            assemblyNames.Add("system.threading.tasks.extensions", "costura.system.threading.tasks.extensions.dll.zip");
        }

        /// <summary>
        /// Receives the full display name from the resolve event, such as "Ninject, Version=...,
        /// Culture=neutral, PublicKeyToken=..."; returning null lets the runtime report its normal
        /// load failure.
        /// </summary>
        public static Assembly ResolveAssembly(string assemblyName)
        {
            // The cache is keyed on the exact display string, so a request that differs only in
            // version or key is tried again.
            if (nullCache.ContainsKey(assemblyName))
            {
                return null;
            }

            var name = new AssemblyName(assemblyName);

            // Checking loaded assemblies first avoids loading a second copy from resources; the
            // match uses only the simple name and culture.
            Assembly assembly = ReadExistingAssembly(name);
            if (assembly != null)
            {
                return assembly;
            }

            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            if (assembly == null)
            {
                // The name is cached before the Retargetable fallback runs, so the next request
                // with this string returns null even when that fallback load succeeds.
                nullCache.Add(assemblyName, true);

                // This fix makes satellite assemblies load properly. Currently only for satellite assemblies that occur once per costura package.
                // See https://github.com/Fody/Costura/issues/156. Also quite relevant https://github.com/dotnet/coreclr/issues/919
                if (name.Flags == AssemblyNameFlags.Retargetable)
                {
                    // pass-thru but with fully qualified reference for CoreClr
                    assembly = Assembly.Load(name);
                }
            }
            return assembly;
        }

        /// <summary>
        /// Maps a null culture to "", which is also the Name of the invariant culture, so both
        /// count as neutral when compared.
        /// </summary>
        static string CultureToString(System.Globalization.CultureInfo culture)
        {
            if (culture == null)
                return "";
            return culture.Name;
        }

        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
                {
                    var assName = assembly.GetName();

                    // Both comparisons ignore case, so a request for "NINJECT, Culture=neutral"
                    // matches a loaded "Ninject" whose culture name is empty.
                    if (string.Equals(assName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(CultureToString(assName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return assembly;
                    }
                }

            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            // Copies in 81920-byte chunks until Read returns 0, which marks the end of the stream.
            byte[] buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0) 
            {
              destination.Write(buffer, 0, read);
            }
        }

        private static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            // A ".zip" resource holds raw deflate data, which DeflateStream reads directly; it is
            // fully inflated into a MemoryStream so that callers get a seekable stream with a
            // known Length.
            if (fullname.EndsWith(".zip"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();

                    CopyTo(deflateStream, memStream);

                    // Rewinds to the start so ReadStream reads from the first inflated byte and
                    // not from the end.
                    memStream.Position = 0;
                    return memStream;
                }
            }

            // An uncompressed resource is returned as it is; GetManifestResourceStream yields null
            // when no resource has this name.
            return executingAssembly.GetManifestResourceStream(fullname);
        }

        /// <summary>
        /// Returns null when the name has no mapping, which ReadFromEmbeddedResources treats as
        /// "not embedded".
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            // The buffer is sized from Length, so this needs a seekable stream such as the
            // MemoryStream that LoadStream returns for ".zip" resources.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames,
            Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();

            // A satellite request, for example "Foo.resources" with culture "de", becomes the key
            // "de.foo.resources"; a neutral culture leaves the key unchanged.
            if (requestedAssemblyName.CultureInfo != null &&
                     !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream); //maybe not the best way to do it
            }

            // Symbols are optional; both resource streams are disposed once their bytes have been
            // copied out.
            using (var loadStream = LoadStream(symbolNames, assemblyName))
            {
                if (loadStream != null)
                {
                    var buffer = ReadStream(loadStream);
                    // Loads the raw image together with its symbol bytes, so the loaded assembly
                    // has debugging information.
                    return Assembly.Load(assemblyData, buffer);
                }

                return Assembly.Load(assemblyData);
            }
        }

        /// <summary>
        /// Must run before the first use of an embedded dependency; each call adds one more
        /// handler.
        /// </summary>
        public static void Attach()
        {
            var currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += (sender, e) => ResolveAssembly(e.Name);
        }
    }
}
