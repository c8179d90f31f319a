/*
 * Writes a diagnostic block to the log through the injected log manager. `Log` runs three steps in
 * a fixed order: a header with date, user, domain, machine, admin state, OS text from the computer
 * info and assembly version; then the numbered command-line arguments; then every public instance
 * property of a configuration object, read by reflection. The argument and configuration steps
 * catch their own exceptions and log them as errors, so a failure there does not stop the steps
 * that follow. `LogReferencedAssemblies` and `LogAssemblyXInfo` write at debug level and are not
 * part of `Log`'s sequence; the protected virtual methods can be overridden or called from derived
 * classes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Logging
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

        /// <summary>
        /// `LogHeader` has no exception handler of its own, so an exception there leaves `Log`
        /// before the arguments and settings are written.
        /// </summary>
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
            // Padding each label to 10 characters lines up the values after one extra space. The
            // invariant culture gives the same date layout on every machine, for example
            // "01/31/2024 14:05:09" rather than a locale-specific form.
            _logManager.WriteInfo($"{"Date:".PadRight(10, ' ')} {DateTime.Now.ToString(CultureInfo.InvariantCulture)}");
            _logManager.WriteInfo($"{"User:".PadRight(10, ' ')} {Environment.UserName}");
            _logManager.WriteInfo($"{"Domain:".PadRight(10, ' ')} {Environment.UserDomainName}");
            _logManager.WriteInfo($"{"Machine:".PadRight(10, ' ')} {Environment.MachineName}");

            var user = WindowsIdentity.GetCurrent();
            // When no identity is returned, the header ends here without the admin, OS and version
            // lines.
            if (user == null) return;

            // Under UAC a non-elevated administrator runs with a filtered token that reports false
            // for this role, so the value reflects elevation as well as group membership.
            var elevatedAdmin = new WindowsPrincipal(user).IsInRole(WindowsBuiltInRole.Administrator);
            _logManager.WriteInfo($"{"UAC+Admin:".PadRight(10, ' ')} {elevatedAdmin}");

            var os = _computerInfo.WinVer;
            _logManager.WriteInfo($"{"Os:".PadRight(10, ' ')} {os}");

            // Only the first informational-version attribute is used; if the assembly has none,
            // `version` is null and the line ends right after the label.
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(true).OfType<AssemblyInformationalVersionAttribute>();
            var version = attributes.FirstOrDefault()?.InformationalVersion;
            _logManager.WriteInfo($"{"Version:".PadRight(10, ' ')} {version}");
        }

        protected virtual void LogCommandLineArgs(IEnumerable<string> args)
        {
            try
            {
                // With null args nothing is written, not even the "Command Line Args:" heading.
                if (args != null)
                {
                    _logManager.WriteInfo("Command Line Args:");
                    var i = 1;
                    foreach (var arg in args)
                    {
                        // The postfix increment numbers arguments from 1, giving lines such as "
                        // arg #1|/silent".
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

        protected virtual void LogConfigSettings(object configurationManager)
        {
            try
            {
                _logManager.WriteInfo("Config Settings:");

                if (configurationManager == null)
                {
                    _logManager.WriteInfo("   configurationManager == null");
                }
                else
                {
                    // Static and non-public properties are skipped. An indexed property has no
                    // index supplied here, so its read throws and is logged through the catch
                    // below.
                    var properties = configurationManager.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

                    foreach (var property in properties)
                    {
                        object str;
                        try
                        {
                            str = property.GetValue(configurationManager, null);
                        }
                        catch (Exception exception)
                        {
                            // A failing getter is shown as the exception type and message in place
                            // of a value, so one bad property does not stop the rest. Reflection
                            // wraps a getter's own exception in `TargetInvocationException`, so
                            // that is usually the type name shown.
                            str = exception.GetType().Name + " " + exception.Message;
                        }
                        // A null value concatenates as an empty string, giving a line such as "
                        // Name: ".
                        _logManager.WriteInfo("   " + property.Name + ": " + str);
                    }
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

                // All assemblies loaded in the current AppDomain are listed once each, sorted by
                // simple name and not by load order.
                var referencedAssemblies = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetName()).OrderBy(x => x.Name).ToList();

                referencedAssemblies.ForEach(
                    assemblyName => _logManager.WriteDebug($"   Assembly: {assemblyName.Name}.  Version: {assemblyName.Version}")
                );
            }
            catch (Exception ex)
            {
                _logManager.WriteError("Error logging LogReferencedAssemblies.");
                _logManager.WriteError(ex);
            }
        }

        /// <summary>
        /// The caller supplies how to get the assembly, for example the entry assembly. A failure
        /// to get the assembly or its location writes a short debug marker and returns, rather than
        /// an error. Only later failures, such as a directory listing that throws, reach the outer
        /// catch and are logged as errors.
        /// </summary>
        protected virtual void LogAssemblyXInfo(string name, Func<Assembly> assemblyFunc)
        {
            try
            {
                _logManager.WriteDebug($"{name} Assembly Info:");

                Assembly assembly;
                try
                {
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

                string assemblyLocation;
                try
                {
                    assemblyLocation = assembly.Location;
                }
                catch (Exception)
                {
                    _logManager.WriteDebug("   Location Not Supported");
                    return;
                }

                // `Path.GetDirectoryName` returns null for a root path; in that case the "Files:"
                // heading is still written, but no list follows it.
                var assemblyXDir = Path.GetDirectoryName(assemblyLocation);

                _logManager.WriteDebug("   Location: " + assemblyLocation);
                _logManager.WriteDebug("   Directory: " + assemblyXDir);
                _logManager.WriteDebug("   Files: ");
                if (assemblyXDir == null)
                {
                    return;
                }

                var files = Directory.GetFiles(assemblyXDir);
                // The listing is capped at the first 50 entries in `Directory.GetFiles` order, so
                // a folder with 120 files logs 50 lines.
                if (files.Length > 50)
                {
                    files = files.Take(50).ToArray();
                }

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
    }
}
