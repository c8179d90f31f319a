/*
 * Writes a diagnostic block through the injected log manager. Log runs three virtual steps in a
 * fixed order: a header with time, user, domain, machine, admin role, OS string and version; the
 * numbered command-line arguments; then every public instance property of a configuration object,
 * read by reflection. Two more virtual helpers list loaded assemblies and one assembly's folder at
 * debug level, but Log does not call them. Except for the header, each step catches its own
 * exceptions and logs them as errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Logging
{
    public class LogDebuggingInfo : ILogDebuggingInfo
    {
        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager _logManager;

        public LogDebuggingInfo(IComputerInfo computerInfo, ILogManager logManager)
        {
            _computerInfo = computerInfo;
            _logManager = logManager;
        }

        public virtual void Log(IEnumerable<string> args, object configurationManager)
        {
            LogHeader();
            LogCommandLineArgs(args);
            LogConfigSettings(configurationManager);
        }

        protected virtual void LogHeader()
        {
            _logManager.WriteInfo("********************************************************************");
            _logManager.WriteInfo("********************************************************************");
            _logManager.WriteInfo("Log Header");

            // Each label is padded to 10 characters so the values line up; "UAC+Admin:" is exactly
            // 10, so it gets no padding. The invariant culture makes the timestamp look the same
            // on every locale.
            _logManager.WriteInfo($"{"Date:".PadRight(10, ' ')} {DateTime.Now.ToString(CultureInfo.InvariantCulture)}");
            _logManager.WriteInfo($"{"User:".PadRight(10, ' ')} {Environment.UserName}");
            _logManager.WriteInfo($"{"Domain:".PadRight(10, ' ')} {Environment.UserDomainName}");
            _logManager.WriteInfo($"{"Machine:".PadRight(10, ' ')} {Environment.MachineName}");

            var identity = WindowsIdentity.GetCurrent();
            // Returning here also skips the admin, OS and version lines, not just the role check.
            if (identity == null) return;
            var principal = new WindowsPrincipal(identity);
            // The check uses the current process token, so with UAC it is true only when the
            // process runs elevated.
            var isInRole = principal.IsInRole(WindowsBuiltInRole.Administrator);
            _logManager.WriteInfo($"{"UAC+Admin:".PadRight(10, ' ')} {isInRole}");

            var winver = _computerInfo.WinVer;
            _logManager.WriteInfo($"{"Os:".PadRight(10, ' ')} {winver}");

            // Reads the attribute from the assembly holding this class, not the entry program; if
            // the attribute is absent, version is null and the line ends after the label.
            var version = Assembly.GetExecutingAssembly().GetCustomAttributes(true).OfType<AssemblyInformationalVersionAttribute>()
                .FirstOrDefault()?.InformationalVersion;
            _logManager.WriteInfo($"{"Version:".PadRight(10, ' ')} {version}");
        }

        protected virtual void LogCommandLineArgs(IEnumerable<string> args)
        {
            try
            {
                if (args != null)
                {
                    _logManager.WriteInfo("Command Line Args:");
                    // Numbering starts at 1 because of the post-increment, so the first line is "
                    // arg #1|value".
                    var i = 1;
                    foreach (var arg in args)
                        _logManager.WriteInfo("   arg #" + i++ + "|" + arg);
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogCommandLineArgs.");
                _logManager.WriteError(ex);
            }
        }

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

                // GetValue is called with no index arguments, so an indexer property throws
                // TargetParameterCountException, which the inner catch writes as that property's
                // value.
                foreach (var propertyInfo in configurationManager.GetType()
                    .GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    object value;
                    try
                    {
                        value = propertyInfo.GetValue(configurationManager, null);
                    }
                    catch (Exception ex)
                    {
                        // A getter that throws is reported through PropertyInfo.GetValue as a
                        // TargetInvocationException, so that type name and its message become the
                        // logged value, and the loop goes on to the next property.
                        value = ex.GetType().Name + " " + ex.Message;
                    }

                    _logManager.WriteInfo("   " + propertyInfo.Name + ": " + value);
                }
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogConfigSettings.");
                _logManager.WriteError(ex);
            }
        }

        protected virtual void LogReferencedAssemblies()
        {
            try
            {
                _logManager.WriteDebug("Referenced Assemblies:");

                // Assemblies already loaded into the current AppDomain are sorted by simple name;
                // ToList is needed because ForEach exists on List, not on IEnumerable.
                AppDomain.CurrentDomain.GetAssemblies()
                    .Select(assembly => assembly.GetName())
                    .OrderBy(x => x.Name)
                    .ToList()
                    .ForEach(assemblyName =>
                    {
                        _logManager.WriteDebug($"   Assembly: {assemblyName.Name}.  Version: {assemblyName.Version}");
                    });
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogReferencedAssemblies.");
                _logManager.WriteError(ex);
            }
        }
        protected virtual void LogAssemblyXInfo(string name, Func<Assembly> assemblyFunc)
        {
            try
            {
                _logManager.WriteDebug(name + " Assembly Info:");
                Assembly assembly;
                try
                {
                    // Any exception from the supplied function is logged as "Get Not Supported",
                    // and no further details are written for that assembly.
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
                    // Location throws NotSupportedException for dynamic assemblies, so that case
                    // ends the section with a note.
                    location = assembly.Location;
                }
                catch (Exception)
                {
                    _logManager.WriteDebug("   Location Not Supported");
                    return;
                }

                var directory = Path.GetDirectoryName(location);

                _logManager.WriteDebug("   Location: " + location);
                _logManager.WriteDebug("   Directory: " + directory);
                _logManager.WriteDebug("   Files: ");
                // The "Files:" header has already been written, so a null directory leaves it with
                // no entries.
                if (directory == null) return;
                var files = Directory.GetFiles(directory);
                // Only the first 50 paths that GetFiles returns are listed.
                if (files.Length > 50) files = files.Take(50).ToArray();
                foreach (var file in files) _logManager.WriteDebug("      " + file);
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogAssemblyXInfo for " + name);
                _logManager.WriteError(ex);
            }
        }
    }
}
