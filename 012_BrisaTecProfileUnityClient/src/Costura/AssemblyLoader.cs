/*
 * Resolves assemblies the runtime cannot find by loading them from the executing assembly's
 * manifest resources, each of which is stored deflate-compressed. Attach hooks ResolveAssembly to
 * the current AppDomain's AssemblyResolve event. Each request first checks a cache of names that
 * already failed, then reuses any loaded assembly with the same simple name and culture, then
 * builds a lowercased key, maps it to a resource name, inflates that resource into memory and
 * loads the bytes. Names that fail are kept in a lock-guarded cache shared by all threads, so
 * repeat requests return null at once. Attach must run before any embedded dependency is first
 * needed, because the handler only sees requests raised after it is subscribed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Costura
{
  internal static class AssemblyLoader
  {
    /// <summary>
    /// Guards every read and write of nullCache, because AssemblyResolve can be raised on several
    /// threads at once and Dictionary is not safe for concurrent writers.
    /// </summary>
    private static readonly object nullCacheLock = new object();
    /// <summary>
    /// Holds the full requested display names, exactly as given in ResolveEventArgs.Name, that
    /// could not be resolved. Only the presence of a key matters; the stored value is always true.
    /// </summary>
    private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

    /// <summary>
    /// Maps a lookup key to a manifest resource name. The key is the lowercased simple assembly
    /// name, prefixed with "culture." for satellite resource assemblies. The dictionary uses the
    /// default case-sensitive comparer, so the culture part must match CultureInfo.Name's casing
    /// exactly, as in the "zh-Hans." and "zh-Hant." keys. Every value ends in ".zip", which makes
    /// LoadStream decompress it.
    /// </summary>
    private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>
    {
      { "audioswitcher.audioapi.coreaudio", "costura.audioswitcher.audioapi.coreaudio.dll.zip" },
      { "audioswitcher.audioapi", "costura.audioswitcher.audioapi.dll.zip" },
      { "automapper", "costura.automapper.dll.zip" },
      { "awssdk.core", "costura.awssdk.core.dll.zip" },
      { "awssdk.s3", "costura.awssdk.s3.dll.zip" },
      { "azure.core", "costura.azure.core.dll.zip" },
      { "castle.core", "costura.castle.core.dll.zip" },
      { "de.microsoft.data.edm.resources", "costura.de.microsoft.data.edm.resources.dll.zip" },
      { "de.microsoft.data.odata.resources", "costura.de.microsoft.data.odata.resources.dll.zip" },
      { "de.microsoft.data.services.client.resources", "costura.de.microsoft.data.services.client.resources.dll.zip" },
      { "de.system.spatial.resources", "costura.de.system.spatial.resources.dll.zip" },
      { "discutils.core", "costura.discutils.core.dll.zip" },
      { "discutils.streams", "costura.discutils.streams.dll.zip" },
      { "discutils.vhd", "costura.discutils.vhd.dll.zip" },
      { "discutils.vhdx", "costura.discutils.vhdx.dll.zip" },
      { "es.microsoft.data.edm.resources", "costura.es.microsoft.data.edm.resources.dll.zip" },
      { "es.microsoft.data.odata.resources", "costura.es.microsoft.data.odata.resources.dll.zip" },
      { "es.microsoft.data.services.client.resources", "costura.es.microsoft.data.services.client.resources.dll.zip" },
      { "es.system.spatial.resources", "costura.es.system.spatial.resources.dll.zip" },
      { "fr.microsoft.data.edm.resources", "costura.fr.microsoft.data.edm.resources.dll.zip" },
      { "fr.microsoft.data.odata.resources", "costura.fr.microsoft.data.odata.resources.dll.zip" },
      { "fr.microsoft.data.services.client.resources", "costura.fr.microsoft.data.services.client.resources.dll.zip" },
      { "fr.system.spatial.resources", "costura.fr.system.spatial.resources.dll.zip" },
      { "google.api.gax", "costura.google.api.gax.dll.zip" },
      { "google.api.gax.rest", "costura.google.api.gax.rest.dll.zip" },
      { "google.apis.auth", "costura.google.apis.auth.dll.zip" },
      { "google.apis.auth.platformservices", "costura.google.apis.auth.platformservices.dll.zip" },
      { "google.apis.core", "costura.google.apis.core.dll.zip" },
      { "google.apis", "costura.google.apis.dll.zip" },
      { "google.apis.platformservices", "costura.google.apis.platformservices.dll.zip" },
      { "google.apis.storage.v1", "costura.google.apis.storage.v1.dll.zip" },
      { "google.cloud.storage.v1", "costura.google.cloud.storage.v1.dll.zip" },
      { "it.microsoft.data.edm.resources", "costura.it.microsoft.data.edm.resources.dll.zip" },
      { "it.microsoft.data.odata.resources", "costura.it.microsoft.data.odata.resources.dll.zip" },
      { "it.microsoft.data.services.client.resources", "costura.it.microsoft.data.services.client.resources.dll.zip" },
      { "it.system.spatial.resources", "costura.it.system.spatial.resources.dll.zip" },
      { "ja.microsoft.data.edm.resources", "costura.ja.microsoft.data.edm.resources.dll.zip" },
      { "ja.microsoft.data.odata.resources", "costura.ja.microsoft.data.odata.resources.dll.zip" },
      { "ja.microsoft.data.services.client.resources", "costura.ja.microsoft.data.services.client.resources.dll.zip" },
      { "ja.system.spatial.resources", "costura.ja.system.spatial.resources.dll.zip" },
      { "ko.microsoft.data.edm.resources", "costura.ko.microsoft.data.edm.resources.dll.zip" },
      { "ko.microsoft.data.odata.resources", "costura.ko.microsoft.data.odata.resources.dll.zip" },
      { "ko.microsoft.data.services.client.resources", "costura.ko.microsoft.data.services.client.resources.dll.zip" },
      { "ko.system.spatial.resources", "costura.ko.system.spatial.resources.dll.zip" },
      { "log4net", "costura.log4net.dll.zip" },
      { "lw.public", "costura.lw.public.dll.zip" },
      { "lw-cloud-io", "costura.lw-cloud-io.exe.zip" },
      { "brisatec.profileunity.azurecommon", "costura.brisatec.profileunity.azurecommon.dll.zip" },
      { "brisatec.profileunity.client.common", "costura.brisatec.profileunity.client.common.dll.zip" },
      { "brisatec.profileunity.client.framework", "costura.brisatec.profileunity.client.framework.dll.zip" },
      { "brisatec.profileunity.client.shortcut", "costura.brisatec.profileunity.client.shortcut.exe.zip" },
      { "microsoft.azure.keyvault.core", "costura.microsoft.azure.keyvault.core.dll.zip" },
      { "microsoft.bcl.asyncinterfaces", "costura.microsoft.bcl.asyncinterfaces.dll.zip" },
      { "microsoft.data.edm", "costura.microsoft.data.edm.dll.zip" },
      { "microsoft.data.odata", "costura.microsoft.data.odata.dll.zip" },
      { "microsoft.data.services.client", "costura.microsoft.data.services.client.dll.zip" },
      { "microsoft.extensions.dependencyinjection.abstractions", "costura.microsoft.extensions.dependencyinjection.abstractions.dll.zip" },
      { "microsoft.graph.core", "costura.microsoft.graph.core.dll.zip" },
      { "microsoft.graph", "costura.microsoft.graph.dll.zip" },
      { "microsoft.identity.client", "costura.microsoft.identity.client.dll.zip" },
      { "microsoft.identitymodel.jsonwebtokens", "costura.microsoft.identitymodel.jsonwebtokens.dll.zip" },
      { "microsoft.identitymodel.logging", "costura.microsoft.identitymodel.logging.dll.zip" },
      { "microsoft.identitymodel.protocols", "costura.microsoft.identitymodel.protocols.dll.zip" },
      { "microsoft.identitymodel.protocols.openidconnect", "costura.microsoft.identitymodel.protocols.openidconnect.dll.zip" },
      { "microsoft.identitymodel.tokens", "costura.microsoft.identitymodel.tokens.dll.zip" },
      { "microsoft.rest.clientruntime.azure", "costura.microsoft.rest.clientruntime.azure.dll.zip" },
      { "microsoft.rest.clientruntime", "costura.microsoft.rest.clientruntime.dll.zip" },
      { "microsoft.win32.primitives", "costura.microsoft.win32.primitives.dll.zip" },
      { "microsoft.windowsazure.storage", "costura.microsoft.windowsazure.storage.dll.zip" },
      { "netstandard", "costura.netstandard.dll.zip" },
      { "newtonsoft.json", "costura.newtonsoft.json.dll.zip" },
      { "ninject", "costura.ninject.dll.zip" },
      { "ninject.extensions.interception", "costura.ninject.extensions.interception.dll.zip" },
      { "ninject.extensions.interception.dynamicproxy", "costura.ninject.extensions.interception.dynamicproxy.dll.zip" },
      { "ninject.extensions.namedscope", "costura.ninject.extensions.namedscope.dll.zip" },
      { "profileunity.legacy", "costura.profileunity.legacy.dll.zip" },
      { "profileunity.public", "costura.profileunity.public.dll.zip" },
      { "profileunity.windowsmanagement", "costura.profileunity.windowsmanagement.dll.zip" },
      { "restsharp", "costura.restsharp.dll.zip" },
      { "ru.microsoft.data.edm.resources", "costura.ru.microsoft.data.edm.resources.dll.zip" },
      { "ru.microsoft.data.odata.resources", "costura.ru.microsoft.data.odata.resources.dll.zip" },
      { "ru.microsoft.data.services.client.resources", "costura.ru.microsoft.data.services.client.resources.dll.zip" },
      { "ru.system.spatial.resources", "costura.ru.system.spatial.resources.dll.zip" },
      { "sevenzipsharp", "costura.sevenzipsharp.dll.zip" },
      { "system.appcontext", "costura.system.appcontext.dll.zip" },
      { "system.buffers", "costura.system.buffers.dll.zip" },
      { "system.collections.concurrent", "costura.system.collections.concurrent.dll.zip" },
      { "system.collections", "costura.system.collections.dll.zip" },
      { "system.collections.nongeneric", "costura.system.collections.nongeneric.dll.zip" },
      { "system.collections.specialized", "costura.system.collections.specialized.dll.zip" },
      { "system.componentmodel", "costura.system.componentmodel.dll.zip" },
      { "system.componentmodel.eventbasedasync", "costura.system.componentmodel.eventbasedasync.dll.zip" },
      { "system.componentmodel.primitives", "costura.system.componentmodel.primitives.dll.zip" },
      { "system.componentmodel.typeconverter", "costura.system.componentmodel.typeconverter.dll.zip" },
      { "system.console", "costura.system.console.dll.zip" },
      { "system.data.common", "costura.system.data.common.dll.zip" },
      { "system.diagnostics.contracts", "costura.system.diagnostics.contracts.dll.zip" },
      { "system.diagnostics.debug", "costura.system.diagnostics.debug.dll.zip" },
      { "system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.zip" },
      { "system.diagnostics.eventlog", "costura.system.diagnostics.eventlog.dll.zip" },
      { "system.diagnostics.fileversioninfo", "costura.system.diagnostics.fileversioninfo.dll.zip" },
      { "system.diagnostics.process", "costura.system.diagnostics.process.dll.zip" },
      { "system.diagnostics.stacktrace", "costura.system.diagnostics.stacktrace.dll.zip" },
      { "system.diagnostics.textwritertracelistener", "costura.system.diagnostics.textwritertracelistener.dll.zip" },
      { "system.diagnostics.tools", "costura.system.diagnostics.tools.dll.zip" },
      { "system.diagnostics.tracesource", "costura.system.diagnostics.tracesource.dll.zip" },
      { "system.diagnostics.tracing", "costura.system.diagnostics.tracing.dll.zip" },
      { "system.drawing.primitives", "costura.system.drawing.primitives.dll.zip" },
      { "system.dynamic.runtime", "costura.system.dynamic.runtime.dll.zip" },
      { "system.globalization.calendars", "costura.system.globalization.calendars.dll.zip" },
      { "system.globalization", "costura.system.globalization.dll.zip" },
      { "system.globalization.extensions", "costura.system.globalization.extensions.dll.zip" },
      { "system.identitymodel.tokens.jwt", "costura.system.identitymodel.tokens.jwt.dll.zip" },
      { "system.interactive.async", "costura.system.interactive.async.dll.zip" },
      { "system.io.compression", "costura.system.io.compression.dll.zip" },
      { "system.io.compression.zipfile", "costura.system.io.compression.zipfile.dll.zip" },
      { "system.io", "costura.system.io.dll.zip" },
      { "system.io.filesystem", "costura.system.io.filesystem.dll.zip" },
      { "system.io.filesystem.driveinfo", "costura.system.io.filesystem.driveinfo.dll.zip" },
      { "system.io.filesystem.primitives", "costura.system.io.filesystem.primitives.dll.zip" },
      { "system.io.filesystem.watcher", "costura.system.io.filesystem.watcher.dll.zip" },
      { "system.io.isolatedstorage", "costura.system.io.isolatedstorage.dll.zip" },
      { "system.io.memorymappedfiles", "costura.system.io.memorymappedfiles.dll.zip" },
      { "system.io.pipes", "costura.system.io.pipes.dll.zip" },
      { "system.io.unmanagedmemorystream", "costura.system.io.unmanagedmemorystream.dll.zip" },
      { "system.linq.async", "costura.system.linq.async.dll.zip" },
      { "system.linq", "costura.system.linq.dll.zip" },
      { "system.linq.expressions", "costura.system.linq.expressions.dll.zip" },
      { "system.linq.parallel", "costura.system.linq.parallel.dll.zip" },
      { "system.linq.queryable", "costura.system.linq.queryable.dll.zip" },
      { "system.management.automation", "costura.system.management.automation.dll.zip" },
      { "system.memory.data", "costura.system.memory.data.dll.zip" },
      { "system.memory", "costura.system.memory.dll.zip" },
      { "system.net.http", "costura.system.net.http.dll.zip" },
      { "system.net.http.winhttphandler", "costura.system.net.http.winhttphandler.dll.zip" },
      { "system.net.nameresolution", "costura.system.net.nameresolution.dll.zip" },
      { "system.net.networkinformation", "costura.system.net.networkinformation.dll.zip" },
      { "system.net.ping", "costura.system.net.ping.dll.zip" },
      { "system.net.primitives", "costura.system.net.primitives.dll.zip" },
      { "system.net.requests", "costura.system.net.requests.dll.zip" },
      { "system.net.security", "costura.system.net.security.dll.zip" },
      { "system.net.sockets", "costura.system.net.sockets.dll.zip" },
      { "system.net.webheadercollection", "costura.system.net.webheadercollection.dll.zip" },
      { "system.net.websockets.client", "costura.system.net.websockets.client.dll.zip" },
      { "system.net.websockets", "costura.system.net.websockets.dll.zip" },
      { "system.numerics.vectors", "costura.system.numerics.vectors.dll.zip" },
      { "system.objectmodel", "costura.system.objectmodel.dll.zip" },
      { "system.reflection", "costura.system.reflection.dll.zip" },
      { "system.reflection.extensions", "costura.system.reflection.extensions.dll.zip" },
      { "system.reflection.primitives", "costura.system.reflection.primitives.dll.zip" },
      { "system.resources.reader", "costura.system.resources.reader.dll.zip" },
      { "system.resources.resourcemanager", "costura.system.resources.resourcemanager.dll.zip" },
      { "system.resources.writer", "costura.system.resources.writer.dll.zip" },
      { "system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll.zip" },
      { "system.runtime.compilerservices.visualc", "costura.system.runtime.compilerservices.visualc.dll.zip" },
      { "system.runtime", "costura.system.runtime.dll.zip" },
      { "system.runtime.extensions", "costura.system.runtime.extensions.dll.zip" },
      { "system.runtime.handles", "costura.system.runtime.handles.dll.zip" },
      { "system.runtime.interopservices", "costura.system.runtime.interopservices.dll.zip" },
      { "system.runtime.interopservices.runtimeinformation", "costura.system.runtime.interopservices.runtimeinformation.dll.zip" },
      { "system.runtime.numerics", "costura.system.runtime.numerics.dll.zip" },
      { "system.runtime.serialization.formatters", "costura.system.runtime.serialization.formatters.dll.zip" },
      { "system.runtime.serialization.json", "costura.system.runtime.serialization.json.dll.zip" },
      { "system.runtime.serialization.primitives", "costura.system.runtime.serialization.primitives.dll.zip" },
      { "system.runtime.serialization.xml", "costura.system.runtime.serialization.xml.dll.zip" },
      { "system.security.claims", "costura.system.security.claims.dll.zip" },
      { "system.security.cryptography.algorithms", "costura.system.security.cryptography.algorithms.dll.zip" },
      { "system.security.cryptography.csp", "costura.system.security.cryptography.csp.dll.zip" },
      { "system.security.cryptography.encoding", "costura.system.security.cryptography.encoding.dll.zip" },
      { "system.security.cryptography.primitives", "costura.system.security.cryptography.primitives.dll.zip" },
      { "system.security.cryptography.x509certificates", "costura.system.security.cryptography.x509certificates.dll.zip" },
      { "system.security.principal", "costura.system.security.principal.dll.zip" },
      { "system.security.principal.windows", "costura.system.security.principal.windows.dll.zip" },
      { "system.security.securestring", "costura.system.security.securestring.dll.zip" },
      { "system.serviceprocess.servicecontroller", "costura.system.serviceprocess.servicecontroller.dll.zip" },
      { "system.spatial", "costura.system.spatial.dll.zip" },
      { "system.text.encoding", "costura.system.text.encoding.dll.zip" },
      { "system.text.encoding.extensions", "costura.system.text.encoding.extensions.dll.zip" },
      { "system.text.encodings.web", "costura.system.text.encodings.web.dll.zip" },
      { "system.text.json", "costura.system.text.json.dll.zip" },
      { "system.text.regularexpressions", "costura.system.text.regularexpressions.dll.zip" },
      { "system.threading", "costura.system.threading.dll.zip" },
      { "system.threading.overlapped", "costura.system.threading.overlapped.dll.zip" },
      { "system.threading.tasks", "costura.system.threading.tasks.dll.zip" },
      { "system.threading.tasks.extensions", "costura.system.threading.tasks.extensions.dll.zip" },
      { "system.threading.tasks.parallel", "costura.system.threading.tasks.parallel.dll.zip" },
      { "system.threading.thread", "costura.system.threading.thread.dll.zip" },
      { "system.threading.threadpool", "costura.system.threading.threadpool.dll.zip" },
      { "system.threading.timer", "costura.system.threading.timer.dll.zip" },
      { "system.valuetuple", "costura.system.valuetuple.dll.zip" },
      { "system.xml.readerwriter", "costura.system.xml.readerwriter.dll.zip" },
      { "system.xml.xdocument", "costura.system.xml.xdocument.dll.zip" },
      { "system.xml.xmldocument", "costura.system.xml.xmldocument.dll.zip" },
      { "system.xml.xmlserializer", "costura.system.xml.xmlserializer.dll.zip" },
      { "system.xml.xpath", "costura.system.xml.xpath.dll.zip" },
      { "system.xml.xpath.xdocument", "costura.system.xml.xpath.xdocument.dll.zip" },
      { "vestris.resourcelib", "costura.vestris.resourcelib.dll.zip" },
      { "zh-Hans.microsoft.data.edm.resources", "costura.zh-Hans.microsoft.data.edm.resources.dll.zip" },
      { "zh-Hans.microsoft.data.odata.resources", "costura.zh-Hans.microsoft.data.odata.resources.dll.zip" },
      { "zh-Hans.microsoft.data.services.client.resources", "costura.zh-Hans.microsoft.data.services.client.resources.dll.zip" },
      { "zh-Hans.system.spatial.resources", "costura.zh-Hans.system.spatial.resources.dll.zip" },
      { "zh-Hant.microsoft.data.edm.resources", "costura.zh-Hant.microsoft.data.edm.resources.dll.zip" },
      { "zh-Hant.microsoft.data.odata.resources", "costura.zh-Hant.microsoft.data.odata.resources.dll.zip" },
      { "zh-Hant.microsoft.data.services.client.resources", "costura.zh-Hant.microsoft.data.services.client.resources.dll.zip" },
      { "zh-Hant.system.spatial.resources", "costura.zh-Hant.system.spatial.resources.dll.zip" },
    };

    /// <summary>
    /// Uses the same keys as assemblyNames and maps them to resources holding debug symbols. When a
    /// key is present, ReadFromEmbeddedResources loads the symbol bytes together with the assembly.
    /// </summary>
    private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

    /// <summary>
    /// Normalizes a culture to a comparable string. A null culture becomes "", so a null culture
    /// and the invariant culture (whose Name is "") compare as equal.
    /// </summary>
    private static string CultureToString(System.Globalization.CultureInfo culture)
    {
      if (culture == null)
      {
        return "";
      }
      return culture.Name;
    }

    /// <summary>
    /// Returns an assembly already loaded in the current AppDomain whose simple name and culture
    /// match the request, ignoring case. Version and public key token are not compared, so any
    /// loaded version counts as a match. Returns null when nothing matches.
    /// </summary>
    private static Assembly ReadExistingAssembly(AssemblyName name)
    {
      var assemblies = AppDomain.CurrentDomain.GetAssemblies();
      foreach (var assembly in assemblies)
      {
        var assemblyName = assembly.GetName();
        // Both tests must pass. For example, a loaded "Newtonsoft.Json" with neutral culture
        // matches a request for "newtonsoft.json, Culture=neutral", but a loaded neutral
        // "System.Spatial" does not match a request for its "de" resource assembly.
        if (string.Equals(assemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase))
        {
          return assembly;
        }
      }
      return null;
    }

    /// <summary>
    /// Copies source to destination in chunks until source reports end of stream. Neither stream is
    /// closed here.
    /// </summary>
    private static void CopyTo(Stream source, Stream destination)
    {
      var buffer = new byte[81920];
      int read;
      // Read returns 0 only at end of stream. Each chunk writes just the bytes actually read,
      // because the last chunk is usually shorter than the buffer.
      while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
      {
        destination.Write(buffer, 0, read);
      }
    }

    /// <summary>
    /// Opens an embedded resource by its exact manifest name. Names ending in ".zip" are treated as
    /// raw deflate data and are fully inflated into a MemoryStream. Any other name is returned as
    /// the resource stream itself, which is null when no such resource exists. The caller owns and
    /// disposes the returned stream.
    /// </summary>
    private static Stream LoadStream(string fullname)
    {
      var current = Assembly.GetExecutingAssembly();
      if (fullname.EndsWith(".zip"))
      {
        // The resource stream and the deflate stream are disposed when this block ends. Only the
        // MemoryStream survives, which is why the data is copied out in full before returning.
        using (var stream = current.GetManifestResourceStream(fullname))
        using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
        {
          var memStream = new MemoryStream();
          CopyTo(deflateStream, memStream);
          // Rewinds the stream so the caller's ReadStream starts at the first inflated byte.
          // Without this, Position would sit at the end and nothing would be read.
          memStream.Position = 0;
          return memStream;
        }
      }

      return current.GetManifestResourceStream(fullname);
    }

    /// <summary>
    /// Looks up name in the given table. It returns null when the key is absent, and callers take
    /// that to mean the assembly or symbols are not embedded.
    /// </summary>
    private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
    {
      var fullname = default(string);
      if (resourceNames.TryGetValue(name, out fullname)) return LoadStream(fullname);
      return null;
    }

    /// <summary>
    /// Reads the whole stream into an array sized from stream.Length. This requires a stream that
    /// reports its length, such as the MemoryStream or manifest resource stream that LoadStream
    /// returns.
    /// </summary>
    private static byte[] ReadStream(Stream stream)
    {
      var buffer = new byte[stream.Length];
      stream.Read(buffer, 0, buffer.Length);
      return buffer;
    }

    /// <summary>
    /// Builds the lookup key from the requested name, loads the assembly bytes from the matching
    /// resource, and loads them together with symbol bytes when symbolNames has the same key.
    /// Returns null when assemblyNames has no entry for the key.
    /// </summary>
    private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
    {
      // Lowercasing makes the simple-name part match the table no matter how the reference was
      // cased. For example, "Newtonsoft.Json" becomes "newtonsoft.json", which maps to
      // "costura.newtonsoft.json.dll.zip".
      var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
      // Only a non-neutral culture adds a prefix. A request for "Microsoft.Data.Edm.resources"
      // with culture "de" becomes the key "de.microsoft.data.edm.resources". With culture neutral,
      // the Name is "", so there is no prefix.
      if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
      {
        assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
      }

      byte[] assemblyBytes;
      using (var stream = LoadStream(assemblyNames, assemblyName))
      {
        // No embedded copy exists, so the method returns null and ResolveAssembly records the name
        // as failed.
        if (stream == null) return null;
        assemblyBytes = ReadStream(stream);
      }

      // The assembly stream has already been disposed at this point; the assembly bytes are fully
      // in memory before the optional symbol resource is opened.
      using (var stream = LoadStream(symbolNames, assemblyName))
      {
        if (stream != null)
        {
          var symbolBytes = ReadStream(stream);
          return Assembly.Load(assemblyBytes, symbolBytes);
        }
      }

      // Loads the assembly from the in-memory bytes. It has no file location on disk.
      return Assembly.Load(assemblyBytes);
    }

    /// <summary>
    /// Handler for AppDomain.AssemblyResolve; its signature matches ResolveEventHandler. It returns
    /// the resolved assembly, or null to let the runtime report the load failure.
    /// </summary>
    public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
    {
      // This check comes first so that names that already failed skip the AppDomain scan and the
      // resource lookup entirely. The lock is released before the slower work below.
      lock (nullCacheLock)
      {
        if (nullCache.ContainsKey(e.Name))
        {
          return null;
        }
      }

      var name = new AssemblyName(e.Name);

      // Reusing an assembly that is already loaded stops a second copy with the same identity from
      // being loaded from resources into the domain.
      var existingAssembly = ReadExistingAssembly(name);
      if (existingAssembly != null)
      {
        return existingAssembly;
      }

      // Embedded resources are the last source this handler offers itself. The retargetable branch
      // below is the only other attempt.
      var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);

      if (assembly == null)
      {
        // The failure is recorded before the retargetable load below. If that load raises
        // AssemblyResolve again with the same name, the nested call returns null at the top
        // instead of recursing.
        lock (nullCacheLock)
        {
          nullCache[e.Name] = true;
        }

        // Only a name whose flags are exactly Retargetable is handed back to Assembly.Load. Any
        // other unresolved name returns null.
        if (name.Flags == AssemblyNameFlags.Retargetable)
        {
          assembly = Assembly.Load(name);
        }
      }

      return assembly;
    }

    /// <summary>
    /// Subscribes the resolver to the current AppDomain. Each call adds another subscription, so it
    /// should run once, before code touches any embedded dependency.
    /// </summary>
    public static void Attach()
    {
      AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
    }
  }
}
