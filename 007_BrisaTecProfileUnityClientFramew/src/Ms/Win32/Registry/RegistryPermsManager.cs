using System.Security.AccessControl;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry
{
    /// <summary>Reads and changes a registry key's access rules (full key names, hive first).</summary>
    public class RegistryPermsManager : IRegistryPermsManager
    {
        private readonly ILogManager _logManager;

        public RegistryPermsManager(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>Logs the key's owner and each access rule, inherited ones marked.</summary>
        public void Report(string key)
        {
            using (var registryKey = Open(key, false))
            {
                var security = registryKey.GetAccessControl();
                _logManager.WriteInfo("key   : " + key);
                _logManager.WriteInfo("owner : " + security.GetOwner(typeof(NTAccount)));
                // This lists both explicit and inherited rules, with identities translated to
                // account names.
                foreach (RegistryAccessRule rule in security.GetAccessRules(true, true, typeof(NTAccount)))
                    _logManager.WriteInfo("rule  : " + rule.IdentityReference + " " + rule.AccessControlType + " " + rule.RegistryRights + (rule.IsInherited ? " (inherited)" : ""));
            }
        }

        /// <summary>
        /// Stops inheritance (keeping the inherited rules as explicit ones) and replaces the
        /// user's rules with read only.
        /// </summary>
        public void Readonly(string key, string user)
        {
            using (var registryKey = Open(key, true))
            {
                var security = registryKey.GetAccessControl();
                // Protecting the key and keeping the inherited rules copies them onto the key as
                // explicit rules. The change is written and read back so those copies are part of
                // the key's own rules, and the purge below then also removes the user's formerly
                // inherited rights.
                security.SetAccessRuleProtection(true, true);
                registryKey.SetAccessControl(security);
                security = registryKey.GetAccessControl();
                security.PurgeAccessRules(new NTAccount(user));
                // ContainerInherit passes the read rule down to subkeys, and PropagationFlags.None
                // applies it to this key as well.
                security.AddAccessRule(new RegistryAccessRule(user, RegistryRights.ReadKey, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                registryKey.SetAccessControl(security);
            }
        }

        /// <summary>Turns inheritance back on and drops the key's explicit rules.</summary>
        public void RestoreInheritance(string key)
        {
            using (var registryKey = Open(key, true))
            {
                var security = registryKey.GetAccessControl();
                // Only explicit rules are removed. Inherited ones are left alone, and they apply
                // again once protection is turned off below.
                foreach (RegistryAccessRule rule in security.GetAccessRules(true, false, typeof(NTAccount)))
                    security.RemoveAccessRuleSpecific(rule);
                security.SetAccessRuleProtection(false, false);
                registryKey.SetAccessControl(security);
            }
        }

        private static RegistryKey Open(string key, bool writable)
        {
            // The hive comes from the key's first part, always in the default view. Writable opens
            // ask only for ChangePermissions and ReadPermissions, which is enough to rewrite the
            // access rules without write access to the values. OpenSubKey returns null for a
            // missing key, which becomes an ArgumentException here.
            var registryKey = RegistryManager.GetHive(key, RegistryView.Default).OpenSubKey(RegistryManager.StripHive(key),
                writable ? RegistryKeyPermissionCheck.ReadWriteSubTree : RegistryKeyPermissionCheck.ReadSubTree,
                writable ? RegistryRights.ChangePermissions | RegistryRights.ReadPermissions : RegistryRights.ReadPermissions);
            if (registryKey == null)
                throw new System.ArgumentException("registry key not found: " + key);
            return registryKey;
        }
    }
}
