/*
 * Feeds administrative-template registry entries to the inherited registry processing and, for
 * entries whose client extension equals one fixed GUID, also applies a rewritten copy. Logon and
 * PostLogon hand base-typed lists to the base class, which calls the overridden Process for each
 * entry. Process first lets the base class apply the entry unchanged. A matching entry is then
 * copied with a key and value name rebuilt by the two static helpers, and the copy is processed
 * again.
 */
using System.Collections.Generic;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Module
{
    internal class AdministrativeTemplateModule : Reg.RegistryModule, IAdministrativeTemplateModule
    {
        public AdministrativeTemplateModule(ILogManager logManager, IRegistryManager registryManager,
            IFilterModule filterModule, IPostFlightManager postFlightManager,
            IModuleErrorHandler moduleErrorHandler)
            : base(logManager, registryManager, filterModule, postFlightManager, moduleErrorHandler)
        {
        }

        public virtual void Logon(IList<AdministrativeTemplateRegistry> administrativeTemplateRegistries, string ini)
        {
            // Generic lists are invariant, so the derived entries are copied into a new base-typed
            // list before the base call; the caller's list is not changed.
            var registries = new List<Registry>(administrativeTemplateRegistries);
            base.Logon(registries, ini);
        }

        public virtual void PostLogon(IList<AdministrativeTemplateRegistry> administrativeTemplateRegistries,
            string ini)
        {
            var registries = new List<Registry>(administrativeTemplateRegistries);
            base.PostLogon(registries, ini);
        }

        [Log(Args = true)]
        protected override void Process(Registry registry, bool postLogon)
        {
            base.Process(registry, postLogon);

            if (registry is AdministrativeTemplateRegistry administrativeTemplateRegistry)
            {
                if (string.IsNullOrEmpty(administrativeTemplateRegistry.ClientExtension))
                    return;

                // Case is ignored, so a lower-case GUID in the configuration still matches.
                if (administrativeTemplateRegistry.ClientExtension.Equals("{4CFB60C1-FAA6-47f1-89AA-0B18730C9FD3}", System.StringComparison.OrdinalIgnoreCase))
                    ProcessGroupPolicyForZoneMap(administrativeTemplateRegistry, postLogon);
            }
        }

        [Log(Args = true)]
        protected virtual void ProcessGroupPolicyForZoneMap(
            AdministrativeTemplateRegistry administrativeTemplateRegistry, bool postLogon)
        {
            // Because the check is repeated here, an override that calls in with another extension
            // only logs a warning and applies nothing.
            if (!administrativeTemplateRegistry.ClientExtension.Equals(
                "{4CFB60C1-FAA6-47f1-89AA-0B18730C9FD3}", System.StringComparison.OrdinalIgnoreCase))
            {
                _logManager.WriteWarning("ProcessGroupPolicyForZoneMap called for incorrect client extension, '" +
                                         administrativeTemplateRegistry.ClientExtension + "'");
                return;
            }

            // The copy keeps the filter, action, post-login flag, hive and data, but its type is
            // always Sz, so the data is written as a string whatever the source type was.
            var newRegistry = new Registry
            {
                Filter = administrativeTemplateRegistry.Filter,
                Action = administrativeTemplateRegistry.Action,
                ProcessActionPostLogin = administrativeTemplateRegistry.ProcessActionPostLogin,
                Hive = administrativeTemplateRegistry.Hive,
                Key =
                    ProcessGroupPolicyForZoneMapAdjustKey(administrativeTemplateRegistry.Key,
                        administrativeTemplateRegistry.Value),
                DataType = RegistryDataType.Sz,
                Value = ProcessGroupPolicyForZoneMapAdjustValue(administrativeTemplateRegistry.Value),
                Data = administrativeTemplateRegistry.Data
            };

            _logManager.WriteDebug(
                "ProcessGroupPolicyForZoneMap ({4CFB60C1-FAA6-47f1-89AA-0B18730C9FD3}) will process:");

            base.Process(newRegistry, postLogon);
        }

        internal static string ProcessGroupPolicyForZoneMapAdjustValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "*";
            value = value.ToLower();
            if (value.StartsWith("file://"))
                return "file";
            if (value.StartsWith("http://"))
                return "http";
            if (value.StartsWith("https://"))
                return "https";
            if (value.StartsWith("ftp://"))
                return "ftp";
            return "*";
        }

        internal static string ProcessGroupPolicyForZoneMapAdjustKey(string key, string value)
        {
            // An empty result is returned when either the key or the value is null or empty.
            if (string.IsNullOrEmpty(key))
                return "";
            if (string.IsNullOrEmpty(value))
                return "";

            // "...\ZoneMapKey" becomes "...\ZoneMap\Domains"; Replace acts on every occurrence in
            // the key.
            var newKey = key.Replace("ZoneMapKey", "ZoneMap") + "\\Domains";

            value = value.ToLower();
            // Wildcards and schemes are removed wherever they occur: "*.example.com" becomes
            // ".example.com", and the split below drops the empty leading label.
            value = value.Replace("*", "");
            value = value.Replace("file://", "");
            value = value.Replace("http://", "");
            value = value.Replace("https://", "");
            value = value.Replace("ftp://", "");

            var parts = value.Split(new[] {'/'},
                System.StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return newKey;

            var domainParts = parts[0].Split(new[] {'.'},
                System.StringSplitOptions.RemoveEmptyEntries);
            if (domainParts.Length == 0)
                return newKey;

            switch (domainParts.Length)
            {
                case 1:
                    return newKey + "\\" + domainParts[0];
                case 2:
                    return newKey + "\\" + domainParts[0] + "." + domainParts[1];
                default:
                    newKey = newKey + "\\" + domainParts[domainParts.Length - 2] + "." +
                             domainParts[domainParts.Length - 1] + "\\";
                    // The first label follows the trailing backslash directly and each later label
                    // gets a leading dot, so the left-to-right order is kept.
                    for (var i = 0; i < domainParts.Length - 2; i++)
                        if (newKey.EndsWith("\\"))
                            newKey += domainParts[i];
                        else
                            newKey += "." + domainParts[i];
                    return newKey;
            }
        }
    }
}
