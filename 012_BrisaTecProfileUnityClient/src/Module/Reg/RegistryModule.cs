/*
 * Applies configured registry actions (create or delete a key, write or delete a value) in two
 * passes: one at logon and one after login. Logon and PostLogon each check whether any entry
 * qualifies, then hand the whole list to Process. Process checks every entry again against its
 * filter and its post-login flag, so each entry runs in only one pass. When entries are flagged
 * for post-login, the logon pass also registers an early post-flight run. The static helpers build
 * full key paths, map data types to value kinds and normalise hex text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Module.Reg
{
    internal class RegistryModule : IRegistryModule
    {
        /// <summary>
        /// Hive prefixes end in a backslash, so a key only has to be appended after its own leading
        /// backslashes are trimmed.
        /// </summary>
        private const string HKeyClassesRoot = "HKEY_CLASSES_ROOT\\";
        private const string HKeyCurrentUser = "HKEY_CURRENT_USER\\";
        private const string HKeyLocalMachine = "HKEY_LOCAL_MACHINE\\";
        private const string HKeyUsers = "HKEY_USERS\\";
        private const string HKeyCurrentConfig = "HKEY_CURRENT_CONFIG\\";
        private readonly IFilterModule _filterModule;
        protected readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;
        private readonly IPostFlightManager _postFlightManager;
        protected readonly IRegistryManager _registryManager;

        public RegistryModule(ILogManager logManager, IRegistryManager registryManager, IFilterModule filterModule,
            IPostFlightManager postFlightManager, IModuleErrorHandler moduleErrorHandler)
        {
            _logManager = logManager;
            _registryManager = registryManager;
            _filterModule = filterModule;
            _postFlightManager = postFlightManager;
            _moduleErrorHandler = moduleErrorHandler;
        }

        /// <summary>
        /// Process runs for every entry if at least one passes its filter; entries that fail are
        /// skipped one by one inside Process. The post-flight registration here does not depend on
        /// any filter result.
        /// </summary>
        public virtual void Logon(IList<Client.Common.Model.Registry> registries, string ini)
        {
            if (ShouldLogonBePerformed(registries)) Process(registries, false, ini);

            if (registries.Any(x => x.ProcessActionPostLogin))
                _postFlightManager.Add(Client.Model.Module.Registry, PostFlightTiming.Early, true, ini, null);
        }

        /// <summary>
        /// Only entries that both pass their filter and are flagged for post-login make this pass
        /// worth running.
        /// </summary>
        public virtual void PostLogon(IList<Client.Common.Model.Registry> registries, string ini)
        {
            if (ShouldPostLogonBePerformed(registries)) Process(registries, true, ini);
        }

        private bool ShouldLogonBePerformed(IEnumerable<Client.Common.Model.Registry> registries)
        {
            return registries.Any(x => _filterModule.Process(x.Filter));
        }

        private bool ShouldPostLogonBePerformed(IEnumerable<Client.Common.Model.Registry> registries)
        {
            return registries.Any(x => _filterModule.Process(x.Filter) && x.ProcessActionPostLogin);
        }

        /// <summary>
        /// Each entry runs inside a delegate passed to the module error handler, so an exception
        /// from one entry, such as an unknown action, goes to that handler instead of escaping this
        /// loop.
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        protected virtual void Process(IList<Client.Common.Model.Registry> registries, bool postLogon, string ini)
        {
            _logManager.WriteInfo("RegistryModule.Process start");

            foreach (var registry in registries)
                _moduleErrorHandler.Handle(Client.Model.Module.Registry, () => Process(registry, postLogon));

            // The post-flight registration is queued only on the logon pass; on the post-login
            // pass postLogon is true and nothing is added.
            if (registries.Any(x => x.ProcessActionPostLogin) && !postLogon)
                _postFlightManager.Add(Client.Model.Module.Registry, PostFlightTiming.Early, true, ini, null);

            _logManager.WriteInfo("RegistryModule.Process end");
        }

        [Log(Args = true)]
        protected virtual void Process(Client.Common.Model.Registry registry, bool postLogon)
        {
            _logManager.WriteDebug(registry);

            if (!_filterModule.Process(registry.Filter))
            {
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // An entry with ProcessActionPostLogin true runs only when postLogon is true, and one
            // with it false runs only when postLogon is false. This keeps the same list from being
            // applied twice across the two passes.
            if (registry.ProcessActionPostLogin != postLogon)
            {
                _logManager.WriteDebug("ProcessActionPostLogin == " + registry.ProcessActionPostLogin +
                                       ", postFlight == " + postLogon + " will not process now");
                return;
            }

            var key = GetFullKey(registry);
            _logManager.WriteDebug("key: " + key);

            if (registry.Action == RegistryActionType.AddKey)
            {
                _logManager.WriteDebug("CreateSubKey...");
                _registryManager.CreateSubKey(key);
                return;
            }

            if (registry.Action == RegistryActionType.DeleteKey)
            {
                _logManager.WriteDebug("DeleteSubKeyTree...");
                _registryManager.DeleteSubKeyTree(key);
                return;
            }

            if (registry.Action == RegistryActionType.WriteValue)
            {
                _logManager.WriteDebug("SetValue...");
                object data;
                // Hex text is cleaned of dashes, commas and spaces first. A DWORD is read as
                // written, so "00-00-01-00" becomes 256 and "FFFFFFFF" becomes -1. A QWORD has its
                // byte pairs reversed before parsing, so "0100000000000000" becomes 1. MULTI_SZ
                // data is split on CRLF with empty lines dropped.
                if (registry.DataType == RegistryDataType.Binary)
                    data = BitConverter2.HexToBytes(CleanHexString(registry.Data));
                else if (registry.DataType == RegistryDataType.Dword)
                    data = Convert.ToInt32(CleanHexString(registry.Data), 16);
                else if (registry.DataType == RegistryDataType.Qword)
                    data = Convert.ToInt64(ReverseHexString(CleanHexString(registry.Data)), 16);
                else if (registry.DataType == RegistryDataType.MultiSz)
                    data = registry.Data.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                else
                    data = registry.Data;
                _registryManager.SetValue(key, GetValue(registry), data, ToRegistryValueKind(registry.DataType));
                return;
            }

            if (registry.Action == RegistryActionType.DeleteValue)
            {
                _logManager.WriteDebug("DeleteValue...");
                _registryManager.DeleteValue(key, GetValue(registry));
                return;
            }

            // Reached only for an action that matches none of the four branches above.
            throw new ArgumentException(registry.Action.GetType().Name + " " + registry.Action);
        }

        private static string CleanHexString(string hex)
        {
            // Returns null for null input, thanks to the null-conditional operator.
            return hex?.Replace("-", "").Replace(",", "").Replace(" ", "");
        }

        /// <summary>
        /// Reverses the order of two-character pairs, not single characters. For example,
        /// "0102030405060708" becomes "0807060504030201": at i=15 the pair "08" is appended, then
        /// "07", and so on. The loop stops once i reaches 0.
        /// </summary>
        internal static string ReverseHexString(string hex)
        {
            if (hex == null) return null;

            var sb = new StringBuilder();
            for (var i = hex.Length - 1; i > 0; i -= 2)
            {
                var ch1 = hex[i];
                var ch0 = hex[i - 1];
                sb.Append(ch0);
                sb.Append(ch1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Any hive outside the five listed values throws ArgumentException.
        /// </summary>
        internal static string ToHivePath(RegistryHiveType registryHiveType)
        {
            string hivePath;
            if (registryHiveType == RegistryHiveType.ClassesRoot) hivePath = HKeyClassesRoot;
            else if (registryHiveType == RegistryHiveType.CurrentUser) hivePath = HKeyCurrentUser;
            else if (registryHiveType == RegistryHiveType.LocalMachine) hivePath = HKeyLocalMachine;
            else if (registryHiveType == RegistryHiveType.Users) hivePath = HKeyUsers;
            else if (registryHiveType == RegistryHiveType.CurrentConfig) hivePath = HKeyCurrentConfig;
            else
                throw new ArgumentException(registryHiveType.GetType().Name + registryHiveType);

            return hivePath;
        }

        /// <summary>
        /// Any data type without a matching value kind throws ArgumentException. Types not handled
        /// explicitly in Process are written as the raw Data string with the kind mapped here.
        /// </summary>
        private static Microsoft.Win32.RegistryValueKind ToRegistryValueKind(RegistryDataType registryDataType)
        {
            Microsoft.Win32.RegistryValueKind registryValueKind;
            if (registryDataType == RegistryDataType.Binary) registryValueKind = Microsoft.Win32.RegistryValueKind.Binary;
            else if (registryDataType == RegistryDataType.Dword) registryValueKind = Microsoft.Win32.RegistryValueKind.DWord;
            else if (registryDataType == RegistryDataType.ExpandSz) registryValueKind = Microsoft.Win32.RegistryValueKind.ExpandString;
            else if (registryDataType == RegistryDataType.MultiSz) registryValueKind = Microsoft.Win32.RegistryValueKind.MultiString;
            else if (registryDataType == RegistryDataType.Sz) registryValueKind = Microsoft.Win32.RegistryValueKind.String;
            else if (registryDataType == RegistryDataType.Qword) registryValueKind = Microsoft.Win32.RegistryValueKind.QWord;
            else
                throw new ArgumentException(registryDataType.GetType().Name + " " + registryDataType);

            return registryValueKind;
        }

        /// <summary>
        /// Gives the key without its hive prefix. Leading backslashes are trimmed, so "\Software\X"
        /// becomes "Software\X".
        /// </summary>
        internal static string GetKey(Client.Common.Model.Registry registry)
        {
            return registry.Key.TrimStart('\\');
        }

        internal static string GetFullKey(Client.Common.Model.Registry registry)
        {
            return GetFullKey(registry.Hive, registry.Key);
        }

        /// <summary>
        /// For example, CurrentUser with key "\Software\X" gives "HKEY_CURRENT_USER\Software\X".
        /// </summary>
        internal static string GetFullKey(RegistryHiveType hive, string key)
        {
            return ToHivePath(hive) + key.TrimStart('\\');
        }

        /// <summary>
        /// An empty value name or a bare @ gives null, meaning no value name. The quoted form "@"
        /// gives the literal name @, so a value really named @ can still be addressed. Other names
        /// pass through unchanged.
        /// </summary>
        internal static string GetValue(Client.Common.Model.Registry registry)
        {
            if (String.IsNullOrEmpty(registry.Value))
            {
                return null;
            }

            if (registry.Value.Equals("@", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (registry.Value.Equals("\"@\"", StringComparison.OrdinalIgnoreCase))
            {
                return "@";
            }

            return registry.Value;
        }

        /// <summary>
        /// With a null value the full key is returned as is. Otherwise one separator is ensured, so
        /// key "Software\X\" with value "V" gives "HKEY_CURRENT_USER\Software\X\V".
        /// </summary>
        internal static string GetFullKeyAndValue(Client.Common.Model.Registry registry)
        {
            var key = GetFullKey(registry);
            var value = GetValue(registry);
            return value == null ? key : key.TrimEnd('\\') + "\\" + value;
        }

        /// <summary>
        /// Same joining rule as GetFullKeyAndValue, but without the hive prefix.
        /// </summary>
        internal static string GetKeyAndValue(Client.Common.Model.Registry registry)
        {
            var key = GetKey(registry);
            var value = GetValue(registry);
            return value == null ? key : key.TrimEnd('\\') + "\\" + value;
        }
    }
}
