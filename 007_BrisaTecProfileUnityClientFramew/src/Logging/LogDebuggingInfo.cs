/*
 * Writes a diagnostic snapshot of the running client to the log. LogDebuggingInfo.Log writes, in
 * order, a header about the user, machine, OS and build, then the command-line arguments, then
 * every public property of a configuration object read by reflection, then the hotfix ticket list.
 * HotfixTicketLog turns the executing assembly's informational version into a major.minor.build
 * release and picks the matching entries from its static newest-first table. LogCommandLineArgs
 * and LogConfigSettings catch their own exceptions and log them as errors, so a failure there does
 * not stop the later sections.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.Logging
{
    using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

    using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Reflection;
	using System.Security.Principal;

    public class LogDebuggingInfo : ILogDebuggingInfo
    {
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;

        public LogDebuggingInfo(IComputerInfo computerInfo, ILogManager logManager)
        {
            _computerInfo = computerInfo;
            _logManager = logManager;
        }

        /// <summary>
        /// The four steps run in a fixed order. LogHeader has no try/catch of its own, so an
        /// exception there escapes before the arguments, settings and tickets are written.
        /// </summary>
        [LogAttribute]
        public virtual void Log(IEnumerable<string> args, object configurationManager)
        {
            LogHeader();
            LogCommandLineArgs(args);
            LogConfigSettings(configurationManager);
            LogHotFixTickets();
        }

        [LogAttribute]
        protected virtual void LogHeader()
        {
            _logManager.WriteInfo("********************************************************************");
            _logManager.WriteInfo("********************************************************************");
            _logManager.WriteInfo("Log Header");
            // Each label is padded to 10 characters so the values line up in one column.
            // "UAC+Admin:" is exactly 10 characters, so it gets no padding. The invariant culture
            // keeps the date format the same whatever the machine's locale is.
            _logManager.WriteInfo($"{"Date:".PadRight(10, ' ')} {DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            _logManager.WriteInfo($"{"User:".PadRight(10, ' ')} {Environment.UserName}");
            _logManager.WriteInfo($"{"Domain:".PadRight(10, ' ')} {Environment.UserDomainName}");
            _logManager.WriteInfo($"{"Machine:".PadRight(10, ' ')} {Environment.MachineName}");
            var identity = WindowsIdentity.GetCurrent();
            // If the identity is null the method returns here, so the admin, session, OS and
            // version lines are not written.
            if (identity == null) return;

            // only build the principal/role check when the current identity
            // could actually be resolved; otherwise there is nothing to
            // report and constructing the principal is wasted work.
            var runAsAdmin = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            // IsInRole(Administrator) reports true only when the process token carries the
            // Administrators role. Under UAC that means the process is elevated, not just that the
            // user belongs to the group.
            _logManager.WriteInfo($"{"UAC+Admin:".PadRight(10, ' ')} {runAsAdmin}");
	        _logManager.WriteInfo($"{"SessionId:".PadRight(10, ' ')} {Process.GetCurrentProcess().SessionId}");

	        var os = _computerInfo.WinVer;
            _logManager.WriteInfo($"{"Os:".PadRight(10, ' ')} {os}");
            var version = InformationalVersion();
            _logManager.WriteInfo($"{"Version:".PadRight(10, ' ')} {version}");
        }

        [LogAttribute]
        protected virtual void LogCommandLineArgs(IEnumerable<string> args)
        {
            try
            {
                if (args != null)
                {
                    _logManager.WriteInfo("Command Line Args:");
                    // Numbering starts at 1, so the first argument is written as "   arg
                    // #1|value". A null sequence writes no lines at all, not even the heading.
                    var i = 1;
                    foreach (var arg in args)
                    {
                        _logManager.WriteInfo("   arg #" + i++ + "|" + arg);
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogCommandLineArgs.");
                _logManager.WriteError(ex);
            }
        }

        [LogAttribute]
        protected virtual void LogConfigSettings(object configurationManager)
        {
            try
            {
                _logManager.WriteInfo("Config Settings:");
                if (configurationManager == null)
                {
                    _logManager.WriteInfo("   configurationManager == null");
                    return;
                }
                var type = configurationManager.GetType();
                // Only public instance properties are read. An indexer shows up here too, and
                // calling GetValue on it with no index throws. That exception is caught below and
                // written in place of the value.
                var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (var propertyInfo in properties)
                {
                    object obj;
                    try
                    {
                        obj = propertyInfo.GetValue(configurationManager, null);
                    }
                    catch (Exception ex)
                    {
                        // A throwing getter is logged as its exception type name and message, so
                        // one bad property does not stop the remaining ones. A null value
                        // concatenates as an empty string.
                        obj = ex.GetType().Name + " " + ex.Message;
                    }
                    _logManager.WriteInfo("   " + propertyInfo.Name + ": " + obj);
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogConfigSettings.");
                _logManager.WriteError(ex);
            }
        }

        [LogAttribute]
        protected virtual void LogReferencedAssemblies()
        {
            try
            {
                _logManager.WriteDebug("Referenced Assemblies:");
                // Lists every assembly loaded in the current AppDomain at debug level, sorted by
                // simple name, with its version.
                AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetName()).OrderBy(x => x.Name).ToList()
                    .ForEach(assemblyName => _logManager.WriteDebug($"   Assembly: {assemblyName.Name}.  Version: {assemblyName.Version}"));
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogReferencedAssemblies.");
                _logManager.WriteError(ex);
            }
        }

        [LogAttribute]
        protected virtual void LogAssemblyXInfo(string name, Func<Assembly> assemblyFunc)
        {
            try
            {
                _logManager.WriteDebug(name + " Assembly Info:");
                Assembly assembly;
                try
                {
                    // The delegate is invoked inside its own try, so a throwing getter logs "Get
                    // Not Supported" and returns without treating it as an error.
                    assembly = assemblyFunc.Invoke();
                }
                catch (Exception)
                {
                    _logManager.WriteDebug("   Get Not Supported");
                    return;
                }

                if (assembly == null)
                {
                    _logManager.WriteDebug("   null");
                    return;
                }

                string location;
                try
                {
                    // Location can throw for some assemblies, for example dynamic ones, which is
                    // why it is read inside its own try.
                    location = assembly.Location;
                }
                catch (Exception)
                {
                    _logManager.WriteDebug("   Location Not Supported");
                    return;
                }

                var directory = System.IO.Path.GetDirectoryName(location);
                _logManager.WriteDebug("   Location: " + location);
                _logManager.WriteDebug("   Directory: " + directory);
                _logManager.WriteDebug("   Files: ");
                // GetDirectoryName returns null for a root path, and in that case no files are
                // listed after the "Files:" heading.
                if (directory == null) return;

                var files = System.IO.Directory.GetFiles(directory);
                // At most the first 50 entries are written, in the order Directory.GetFiles
                // returns them.
                if (files.Length > 50) files = files.Take(50).ToArray();
                foreach (var file in files)
                {
                    _logManager.WriteDebug("      " + file);
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogAssemblyXInfo for " + name);
                _logManager.WriteError(ex);
            }
        }

        private void LogHotFixTickets()
        {
            var version = InformationalVersion();
            // The version is parsed here first so that an unusable version produces a reason line.
            // Lines parses it again and would otherwise just yield nothing.
            if (HotfixTicketLog.ReleaseVersion(version) == null)
            {
                _logManager.WriteDebug("Hotfix Tickets: client version could not be parsed: " + (version ?? "<null>"));
                return;
            }

            foreach (var line in HotfixTicketLog.Lines(version))
                _logManager.WriteDebug(line);
        }

        /// <summary>
        /// Returns the first AssemblyInformationalVersionAttribute of the executing assembly, or
        /// null if there is none. A null becomes "&lt;null&gt;" in the message above.
        /// </summary>
        private static string InformationalVersion()
        {
            return Assembly.GetExecutingAssembly().GetCustomAttributes(true)
                .OfType<AssemblyInformationalVersionAttribute>()
                .FirstOrDefault()?.InformationalVersion;
        }
    }

    /// <summary>
    /// Resolves an AssemblyInformationalVersion to the shipped client release whose
    /// hotfix window the machine belongs to, and emits one log line per entry:
    /// the bare release first, then each indented ticket in that window.
    /// </summary>
    internal static class HotfixTicketLog
    {
        /// <summary>
        /// Pairs one hotfix version string with the ticket identifiers it shipped. The tickets are
        /// written in the order they were passed in.
        /// </summary>
        internal sealed class HotfixEntry
        {
            internal string Version { get; }
            internal IReadOnlyList<string> Tickets { get; }
            internal HotfixEntry(string version, params string[] tickets)
            {
                Version = version;
                Tickets = tickets;
            }
        }

        // Newest hotfix first.
        internal static readonly IReadOnlyList<HotfixEntry> Entries = new[]
        {
            new HotfixEntry("6.9.5-hf5", "PUNC-2539", "PUNC-2577", "PUNC-2605"),
            new HotfixEntry("6.9.5-hf4.1", "PUNC-2572"),
            new HotfixEntry("6.9.5-hf4", "PUNC-2505", "PUNC-2513", "PUNC-2514", "PUNC-2545", "PUNC-2544", "PUNC-2546", "PUNC-2559"),
            new HotfixEntry("6.9.5-hf3", "PUNC-2482", "PUNC-2487", "PUNC-2504"),
            new HotfixEntry("6.9.5-hf2", "PUNC-2452", "PUNC-2453", "PUNC-2454", "PROUDOTNET-4148", "PUNC-2460", "PUNC-2476", "PUNC-2483", "PUNC-2485"),
            new HotfixEntry("6.9.5-hf1", "PUNC-2448", "PUNC-2449", "PUNC-2446", "PUNC-2445", "PUNC-2440", "PUNC-2443", "PUNC-2442", "PUNC-2441", "PUNC-2438", "PUNC-2435", "PUNC-2436"),
            new HotfixEntry("6.8.7-r2-hf13", "PUNC-2432"),
            new HotfixEntry("6.8.7-r2-hf10", "PUNC-2394"),
            new HotfixEntry("6.8.7-r2-hf7", "PUNC-2311"),
            new HotfixEntry("6.8.7-r2-hf6", "PUNC-2273"),
            new HotfixEntry("6.8.7-r2-hf5", "PUNC-2263", "PUNC-2264"),
            new HotfixEntry("6.8.7-r2-hf3", "PUNC-2249", "PUNC-2236", "PUNC-2230", "PUNC-2200"),
            new HotfixEntry("6.8.7-r2-hf2", "PUNC-2213", "PUNC-2209", "PUNC-2208", "PUNC-2204"),
            new HotfixEntry("6.8.7-r2-hf1", "PUNC-2170", "PUNC-2167", "PUNC-2177", "PUNC-2168", "PROUDOTNET-3564", "PUNC-2179", "PUNC-2141", "PUNC-2190", "PUNC-2191", "PUNC-2192")
        };

        // "6.9.5-hf4.1" -> "6.9.5"; "6.9.5-hf3+git.abc123" (unshipped) -> "6.9.5".
        // Everything from the first ' ' or '-' is a pre-release/hotfix suffix.
        internal static string ReleaseVersion(string version)
        {
            // A null version yields null, and callers treat that as "no release".
            if (version == null) return null;
            var core = version.Split(' ', '-')[0];
            Version parsed;
            if (!Version.TryParse(core, out parsed) || parsed.Build < 0) return null;
            return parsed.Major + "." + parsed.Minor + "." + parsed.Build;
        }

        // "6.9.5-hf4.1" is present in a "6.9.5" window; any hotfix of an older
        // release is not. The dash check keeps "6.9.50-hf1" out of it's "6.9.5".
        internal static bool MatchesRelease(string hotfixVersion, string releaseVersion)
        {
            // releaseVersion is expected to be non-null. Lines only calls this after
            // ReleaseVersion has succeeded.
            if (string.IsNullOrEmpty(hotfixVersion)) return false;
            return hotfixVersion == releaseVersion ||
                   hotfixVersion.StartsWith(releaseVersion + "-", StringComparison.Ordinal);
        }

        /// <summary>
        /// Filters entries in the order given and keeps all that match. For a "6.8.7" client all
        /// eight "6.8.7-r2-…" entries match through the "6.8.7-" prefix; for "6.9.5" the six hf
        /// entries match.
        /// </summary>
        internal static IEnumerable<string> Lines(string clientVersion, IEnumerable<HotfixEntry> entries)
        {
            var releaseVersion = ReleaseVersion(clientVersion);
            // The header is yielded lazily, just before the first matching entry. A parsable
            // version with no matching entry therefore produces no lines at all, not even "Hotfix
            // Tickets:".
            var headerYielded = false;

            // no resolvable release -> emit nothing. The caller (LogHotFixTickets)
            // already reports why; yielding anything here would attach the tickets
            // to a version we only guessed at.
            if (releaseVersion != null)
            {
                foreach (var entry in entries)
                {
                    if (!MatchesRelease(entry.Version, releaseVersion)) continue;
                    if (!headerYielded)
                    {
                        yield return "Hotfix Tickets:";
                        headerYielded = true;
                    }
                    yield return entry.Version;
                    foreach (var ticket in entry.Tickets)
                        yield return "   " + ticket;
                }
            }
        }

        /// <summary>
        /// Uses the built-in Entries table. The two-argument overload accepts any sequence of
        /// entries.
        /// </summary>
        internal static IEnumerable<string> Lines(string clientVersion)
        {
            return Lines(clientVersion, Entries);
        }
    }
}
