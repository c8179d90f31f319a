/*
 * Applies configured user and system environment variables at logon, and expands %VAR% references
 * throughout a configuration object graph. Logon filters the list, then ProcessLogon routes each
 * passing entry through Process to the user or system setter under the module error handler. Each
 * setter updates the current process's variable, writes or deletes the matching registry value,
 * then calls the native SendMessageTimeout wrapper. Logon registers a post-flight entry only if
 * some variable was applied. ExpandConfigEnvVars walks the configuration by reflection, rewriting
 * string properties in place and recording what changed in a report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Model;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    /// Collaborators are injected once and held read-only; the class keeps no other instance state,
    /// so Logon and PostLogon depend only on their arguments and these services.
    /// </summary>
    internal class EnvironmentVariableModule : IEnvironmentVariableModule
    {
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPostFlightManager _postFlightManager;
        private readonly IRegistryManager _registryManager;

        public EnvironmentVariableModule(ILogManager logManager, IFilterModule filterModule, IRegistryManager registryManager, IPostFlightManager postFlightManager, IModuleErrorHandler moduleErrorHandler)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _registryManager = registryManager;
            _postFlightManager = postFlightManager;
            _moduleErrorHandler = moduleErrorHandler;
        }

        #region Methods - IEnvironmentVariableModule

        /// <summary>
        /// The ini string is not read here; ProcessLogon passes it unchanged to the post-flight
        /// registration.
        /// </summary>
        public virtual void Logon(IList<EnvironmentVariable> environmentVariables, string ini)
        {
            if (this.ShouldLogonBePerformed(environmentVariables))
            {
                this.ProcessLogon(environmentVariables, ini);
            }
        }

        public virtual void PostLogon()
        {
            if (this.ShouldPostLogonBePerformed())
            {
                this.ProcessPostLogon();
            }
        }

        /// <summary>
        /// True when at least one entry's filter passes; an empty list gives false, so Logon does
        /// nothing. Process evaluates each filter again per entry, so only passing entries are
        /// applied.
        /// </summary>
        private bool ShouldLogonBePerformed(IEnumerable<EnvironmentVariable> environmentVariables)
        {
            return
                environmentVariables
                    .Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        /// Always true, so PostLogon always runs ProcessPostLogon.
        /// </summary>
        private bool ShouldPostLogonBePerformed()
        {
            return true;
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLogon(IList<EnvironmentVariable> environmentVariables, string ini)
        {
            _logManager.WriteInfo("EnvironmentVariableModule.ProcessLogon start");

            // Captured by the lambda below; it stays false unless some Process call returns true
            // without throwing first.
            var setSomething = false;

            // OrderBy groups entries by the underlying order of VariableType and keeps list order
            // within a type because it is a stable sort; ToList takes a snapshot before any entry
            // is applied.
            foreach (var environmentVariable in environmentVariables
                                                    .OrderBy(x => x.VariableType)
                                                    .ToList())
            {
                // Each entry runs in its own handler call, so a throw from one Process call leaves
                // setSomething untouched for that entry; what happens to the exception is left to
                // the error handler.
                _moduleErrorHandler.Handle(Model.Module.EnvironmentVariables, () =>
                {
                    if (this.Process(environmentVariable))
                    {
                        setSomething = true;
                    }
                });
            }

            if (setSomething)
            {
                // Registered only once per logon, and only when at least one variable passed its
                // filter and was set.
                _postFlightManager.Add(
                    Model.Module.EnvironmentVariables,
                    PostFlightTiming.Early,
                    true,
                    ini,
                    null
                );
            }

            _logManager.WriteInfo("EnvironmentVariableModule.ProcessLogon end");
        }

        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessPostLogon()
        {
            _logManager.WriteInfo("EnvironmentVariableModule.ProcessPostLogon start");

            _logManager.WriteDebug("SendMessageTimeout...");
            // Calls the native wrapper once more after logon processing, with the same timeout
            // value the setters use.
            SendMessageTimeout(10);

            _logManager.WriteInfo("EnvironmentVariableModule.ProcessPostLogon end");
        }

        [Log(Args = true)]
        protected virtual bool Process(EnvironmentVariable environmentVariable)
        {
            // A failing filter returns false, which ProcessLogon reads as nothing applied for this
            // entry.
            if (!_filterModule.Process(environmentVariable.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return false;
            }

            _logManager.WriteDebug(String.Format("type:{0}, variable:{1}, value:{2}",
                environmentVariable.VariableType, environmentVariable.Variable, environmentVariable.Value));

            if (environmentVariable.VariableType == EnvironmentVariableType.User)
            {
                this.SetUserEnvironmentVariable(environmentVariable.Variable, environmentVariable.Value);
            }
            else if (environmentVariable.VariableType == EnvironmentVariableType.System)
            {
                this.SetSystemEnvironmentVariable(environmentVariable.Variable, environmentVariable.Value);
            }
            else
            {
                // Any type other than User or System throws, so the entry is not counted as
                // applied.
                throw new ArgumentException("unexpected VariableType" + environmentVariable.VariableType);
            }

            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Failures inside the walk are caught and logged as a warning rather than rethrown, so
        /// callers keep whatever properties were expanded before the failure; the duration is
        /// logged in both cases.
        /// </summary>
        public void ExpandConfigEnvVars(Client.Common.Model.Configuration configuration, ILogManager logManager)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            logManager.WriteDebug("EnvironmentVariableModule.ExpandConfigEnvVars start");

            var report = new RecursivelyExpandsEnvVarsReport();

            try
            {
                // The namespace prefix limits recursion to types from this client's namespaces, so
                // library objects reachable through properties are not walked.
                RecursivelyExpandsEnvVars(configuration, "BrisaTec.ProfileUnity.Client", report);

                logManager.WriteDebug(String.Format("   ObjectsExamined.Count   : {0}", report.ObjectsExamined.Count));
                logManager.WriteDebug(String.Format("   PropertiesExamined      : {0}", report.PropertiesExamined));
                logManager.WriteDebug(String.Format("   PropertiesUpdated.Count : {0}", report.PropertiesUpdated.Count));
                logManager.WriteDebug(String.Format("   PropertiesUpdated       :"));
                foreach (var propertyString in report.PropertiesUpdated)
                {
                    logManager.WriteDebug("      " + propertyString);
                }
            }
            catch (Exception ex)
            {
                logManager.WriteWarning("EnvironmentVariableModule.ExpandConfigEnvVars " + ex.GetType().Name + " " + ex.Message);
            }

            stopwatch.Stop();

            logManager.WriteDebug(String.Format("EnvironmentVariableModule.ExpandConfigEnvVars duration : {0}", stopwatch.Elapsed));
            logManager.WriteDebug("EnvironmentVariableModule.ExpandConfigEnvVars end");
        }

        #endregion


        #region Methods - VariableType.User

        internal void SetUserEnvironmentVariable(string variable, string value)
        {
            // The process-level variable is set first, even for an empty value; .NET removes the
            // variable when the value is null or empty.
            if (Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.Process) != value)
            {
                Environment.SetEnvironmentVariable(variable, value, EnvironmentVariableTarget.Process);
            }

            // A null, empty or NUL-leading value is treated as a deletion for the registry step
            // below, e.g. "\0abc" removes the value instead of storing it.
            if (String.IsNullOrEmpty(value) || value[0] == 0)
            {
                value = null;
            }

            // Registry changes happen only when the Environment key already exists; the key is
            // never created here.
            if (_registryManager.HasKey(@"HKEY_CURRENT_USER\Environment", RegistryView.Default))
            {
                if (value == null)
                {
                    // Deletion is guarded by HasValue so removing an absent variable is a no-op.
                    if (_registryManager.HasValue(@"HKEY_CURRENT_USER\Environment", variable, RegistryView.Default))
                    {
                        _registryManager.DeleteValue(@"HKEY_CURRENT_USER\Environment", variable, RegistryView.Default);
                    }
                }
                else
                {
                    // Stored as a plain String kind, so a value such as "%USERPROFILE%\bin" is
                    // written literally rather than as an expandable string.
                    _registryManager.SetValue(@"HKEY_CURRENT_USER\Environment", variable, value,
                        RegistryValueKind.String, RegistryView.Default);
                }
            }

            // Called after every single user variable, not once per batch.
            SendMessageTimeout(10);
        }

        #endregion

        #region Methods - VariableType.System

        /// <summary>
        /// Same sequence as the user setter, but against the machine-wide Session Manager
        /// Environment key.
        /// </summary>
        internal void SetSystemEnvironmentVariable(string variable, string value)
        {
            if (Environment.GetEnvironmentVariable(variable, EnvironmentVariableTarget.Process) != value)
            {
                Environment.SetEnvironmentVariable(variable, value, EnvironmentVariableTarget.Process);
            }

            if (String.IsNullOrEmpty(value) || value[0] == 0)
            {
                value = null;
            }

            if (_registryManager.HasKey(
                    @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Session Manager\Environment",
                    RegistryView.Default))
            {
                if (value == null)
                {
                    if (_registryManager.HasValue(
                            @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Session Manager\Environment",
                            variable, RegistryView.Default))
                    {
                        _registryManager.DeleteValue(
                            @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Session Manager\Environment",
                            variable, RegistryView.Default);
                    }
                }
                else
                {
                    _registryManager.SetValue(
                        @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Session Manager\Environment",
                        variable, value, RegistryValueKind.String, RegistryView.Default);
                }
            }

            // Called after every single system variable, not once per batch.
            SendMessageTimeout(10);
        }

        #endregion

        #region Methods - User32

        /// <summary>
        /// Native user32 entry point; the IntPtr return value is discarded by the wrapper below.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageTimeout(
            IntPtr windowHandle,
            uint msg,
            IntPtr wParam,
            string lParam,
            uint fuFlags,
            uint timeout,
            IntPtr result);

        /// <summary>
        /// Sends fixed handle and message values with the string "Environment" as lParam, flags 0
        /// and the caller's timeout; the result pointer is zero, so no reply value is collected.
        /// </summary>
        private static void SendMessageTimeout(uint timeout)
        {
            SendMessageTimeout(
                new IntPtr(0xffff),
                0x1A,
                IntPtr.Zero,
                "Environment",
                0,
                timeout,
                IntPtr.Zero);
        }

        /// <summary>
        /// Accumulates counts and names across the whole recursive walk; one instance is shared by
        /// every nested call.
        /// </summary>
        internal class RecursivelyExpandsEnvVarsReport
        {
            public RecursivelyExpandsEnvVarsReport()
            {
                ObjectsExamined = new List<string>();
                PropertiesUpdated = new List<string>();
            }

            /// <summary>
            /// Counts every public declared instance property visited, including those whose value
            /// is null.
            /// </summary>
            public int PropertiesExamined { get; set; }

            /// <summary>
            /// One type name per object visited, so repeated types appear more than once.
            /// </summary>
            public List<string> ObjectsExamined { get; }

            /// <summary>
            /// Entries take the form TypeName.PropertyName, one per property whose value actually
            /// changed.
            /// </summary>
            public List<string> PropertiesUpdated { get; }
        }

        /// <summary>
        /// Objects that are null, have no namespace, or whose namespace does not start with the
        /// prefix (case-insensitive) end the walk on that branch.
        /// </summary>
        internal static void RecursivelyExpandsEnvVars(Object o, string nameSpaceStartsWith, RecursivelyExpandsEnvVarsReport report)
        {
            if (o == null)
            {
                return;
            }

            var type = o.GetType();
            var nameSpace = type.Namespace;

            if (nameSpace == null)
            {
                return;
            }

            if (!nameSpace.StartsWith(nameSpaceStartsWith, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            report.ObjectsExamined.Add(type.Name);

            // Examine only class properties which are expandable and class properties which are collections of : string || object

            foreach (var info in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // DeclaredOnly means properties inherited from a base type are neither counted nor
                // expanded.
                report.PropertiesExamined++;

                // GetValue throws for indexed properties; such a throw ends the whole walk and is
                // logged by ExpandConfigEnvVars.
                var propertyValue = info.GetValue(o);

                if (propertyValue == null)
                {
                    continue;
                }

                // Case order matters: string must come before IEnumerable, otherwise a string
                // would be enumerated as chars, which are then dropped by the namespace check.
                switch (propertyValue)
                {
                    case string str:
                        // For example "%TEMP%\logs" becomes the expanded temp path plus "\logs";
                        // unknown variables are left as written, so an unchanged result means
                        // nothing is stored.
                        var newStr = Environment.ExpandEnvironmentVariables(str);
                        if (newStr == str)
                        {
                            break;
                        }
                        // Writing back needs a public setter; a get-only property makes SetValue
                        // throw, ending the walk.
                        info.SetValue(o, newStr);
                        report.PropertiesUpdated.Add(type.Name + "." + info.Name);
                        break;
                    case List<string> lst:
                    {
                        // A new list replaces the old one rather than editing it in place, and
                        // only when at least one item changed.
                        var lst2 = new List<string>();
                        var updated = false;
                        foreach (var item in lst)
                        {
                            var item2 = Environment.ExpandEnvironmentVariables(item);
                            updated = updated || item2 != item;
                            lst2.Add(item2);
                        }
                        if (!updated)
                        {
                            break;
                        }
                        info.SetValue(o, lst2);
                        report.PropertiesUpdated.Add(type.Name + "." + info.Name);
                        break;
                    }
                    case string[] arr:
                    {
                        // Built the same way as the list case: a fresh array of equal length
                        // replaces the property only when some item expanded.
                        var arr2 = new string[arr.Length];
                        var updated = false;
                        for (var i = 0; i < arr.Length; i++)
                        {
                            var item = arr[i];
                            var item2 = Environment.ExpandEnvironmentVariables(item);
                            updated = updated || item2 != item;
                            arr2[i] = item2;
                        }
                        if (!updated)
                        {
                            break;
                        }
                        info.SetValue(o, arr2);
                        report.PropertiesUpdated.Add(type.Name + "." + info.Name);
                        break;
                    }
                    // Other collections are walked item by item; their elements are expanded only
                    // if they are objects from the matching namespaces, so plain strings inside
                    // them stay unexpanded.
                    case IEnumerable enu:
                    {
                        foreach (var obj in enu)
                        {
                            RecursivelyExpandsEnvVars(obj, nameSpaceStartsWith, report);
                        }
                        break;
                    }
                    default:
                        // Any other value is recursed into; values from outside the namespace
                        // prefix return at once.
                        RecursivelyExpandsEnvVars(propertyValue, nameSpaceStartsWith, report);
                        break;
                }
            }
        }

        #endregion


    }
}
