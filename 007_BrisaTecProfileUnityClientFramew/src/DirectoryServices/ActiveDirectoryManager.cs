/*
 * Reads the current user's Active Directory attributes and Windows token group memberships, and
 * keeps them in static caches that every instance shares under one lock. Load first fills the
 * attribute cache through GetUserAdFields, which reads RootDSE, then the default naming context,
 * then searches by sAMAccountName and rebinds to the entry it finds. Load then builds a
 * pipe-separated group list from the process token through GetUserGroupsViaToken and
 * BuildUserGroupsFromSids. GetProperty runs Load on first use and fetches fields missing from the
 * default set on demand. Reset clears all cached state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;

namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    internal class ActiveDirectoryManager : IActiveDirectoryManager
    {
        #region Fields

        /// <summary>
        /// Static, so every instance serializes on it. Load holds it across directory and
        /// SID-translation calls, so GetProperty, UserGroups and Reset block while a load runs.
        /// </summary>
        private static readonly object Locker = new object();

        private readonly IActiveDirectoryManagerConfig _activeDirectoryManagerConfig;

        private readonly IComputerInfo _computerInfo;
        private readonly ILogManager   _logManager;

        /// <summary>
        /// Maps each requested attribute name, plus "primaryGroup", to the attribute's first value
        /// as a string. It stays null until GetUserAdFields reaches the point where it creates the
        /// dictionary.
        /// </summary>
        private static Dictionary<string, string> _cache;
        /// <summary>
        /// Pipe-joined group names. It is null before any load, when the token has no group
        /// collection, and after any transient SID failure.
        /// </summary>
        private static string _userGroups;

        // True once _userGroups is a fully-populated list; false while group
        // resolution is in progress or has hit a transient failure that would
        // leave the list missing entries.
        private static bool _userGroupsComplete = true;

        /// <summary>
        /// Lets BuildUserGroupsFromSids tell a SID that has no name apart from a lookup that
        /// failed, because only the second blocks publishing the list.
        /// </summary>
        internal enum SidResolutionOutcome
        {
            Resolved,         // Translate succeeded, entry kept
            DroppedPermanent, // source told us the SID genuinely does not exist; safe to cache a filtered list
            DroppedTransient  // our own infrastructure failed; do not let this poison a permanent cache
        }

        #endregion Fields

        public ActiveDirectoryManager(IActiveDirectoryManagerConfig activeDirectoryManagerConfig, IComputerInfo computerInfo, ILogManager logManager)
        {
            _activeDirectoryManagerConfig = activeDirectoryManagerConfig;
            _computerInfo                 = computerInfo;
            _logManager                   = logManager;
        }

        /// <summary>
        /// Instance property set at the end of Load whatever happened inside it, so it marks that
        /// an attempt finished, not that data was found.
        /// </summary>
        public bool LoadComplete { get; set; }

        #region Public Methods

        [Log]
        public virtual void LoadAsync(bool skipAdUserFields)
        {
            // No completion handler is attached. Callers learn the result through LoadComplete or
            // by blocking on the lock in the other accessors.
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, args) => { Load(skipAdUserFields); };
            worker.RunWorkerAsync();
        }

        /// <summary>
        ///     Call after getting a complete AD manager instance or after running .Load()
        /// </summary>
        public string GetProperty(string field)
        {
            lock (Locker)
            {
                // Load takes Locker again; Monitor locks are reentrant on the same thread, so this
                // nested call does not deadlock. It also rebuilds the group list.
                if (_cache == null)
                {
                    Load(false);
                }

                // Still null when GetUserAdFields failed before creating the dictionary, for
                // example when the RootDSE bind throws.
                if (_cache == null)
                {
                    return null;
                }
                else
                {
                    if (_cache.ContainsKey(field))
                    {
                        return _cache[field];
                    }
                    else
                    {
                        // A field outside Load's default list triggers a second directory search
                        // for just that field, which also recomputes "primaryGroup".
                        GetUserAdFields(new List<string>
                                        {
                                            field
                                        });
                        // Absent when the search found no user. If the user was found but lacks
                        // the attribute, an empty string is cached and returned from then on
                        // without another search.
                        if (_cache.ContainsKey(field))
                        {
                            return _cache[field];
                        }
                    }
                }
            }

            return null;
        }

        public string UserGroups()
        {
            lock (Locker)
            {
                return _userGroups;
            }
        }

        public string UserGroups(out bool complete)
        {
            // Reads both values under one lock so the list and its flag describe the same load.
            lock (Locker)
            {
                complete = _userGroupsComplete;
                return _userGroups;
            }
        }

        public bool UserGroupsComplete()
        {
            lock (Locker)
            {
                return _userGroupsComplete;
            }
        }

        public void Reset()
        {
            lock (Locker)
            {
                // Returns to the initial state, where the flag reads true while no group list
                // exists.
                _cache              = null;
                _userGroups         = null;
                _userGroupsComplete = true;
            }
        }

        /// <summary>
        ///     Call this function to get the current Groups for the user
        ///     Output is similar to DOMAIN X\group1|LOCAL_DOMAIN X\group2|BUILTIN_DOMAIN X\group3
        /// </summary>
        public void Load(bool skipAdUserFields)
        {
            lock (Locker)
            {
                // Skipping leaves the attribute cache as it was, possibly null, in which case a
                // later GetProperty runs Load(false).
                if (!skipAdUserFields)
                {
                    // Every name here becomes a cache key once the user is found, holding an empty
                    // string when the attribute is absent.
                    var fields = new List<string>
                                 {
                                     // global convenience properties
                                     "givenName",
                                     "initials",
                                     "sn",
                                     "displayName",
                                     "description",
                                     "physicalDeliveryOfficeName",
                                     "telephoneNumber",
                                     "mail",
                                     "wWWHomePage",

                                     // address
                                     "streetAddress",
                                     "postOfficeBox",
                                     "l",
                                     "st",
                                     "postalCode",
                                     "co",

                                     // telecom
                                     "homePhone",
                                     "pager",
                                     "mobile",
                                     "facsimileTelephoneNumber",
                                     "ipPhone",
                                     "info",

                                     // organization
                                     "title",
                                     "department",
                                     "company",

                                     "userPrincipalName",
                                     "distinguishedName",
                                     "primaryGroupId",
                                 };

                    GetUserAdFields(fields);
                }

                try
                {
                    // Passing true puts both "DOMAIN\name" and the bare "name" into the list.
                    GetUserGroupsViaToken(true);
                }
                catch (COMException aEx)
                {
                    // Matched on the exact message text after trimming. Any other COMException
                    // wording is logged as an error. An exception here leaves the completeness
                    // flag false and _userGroups at its previous value.
                    if (aEx.Message.Trim() == "The specified domain either does not exist or could not be contacted.")
                    {
                        _logManager.WriteInfo("ActiveDirectoryManager.Load.GetUserGroupsViaToken COMException '" + aEx.Message + "'");
                    }
                    else
                    {
                        _logManager.WriteError("an error occured in ActiveDirectoryManager.Load.GetUserGroupsViaToken");
                        _logManager.WriteError(aEx);
                    }
                }
                catch (Exception aEx)
                {
                    _logManager.WriteError("an error occured in ActiveDirectoryManager.Load().GetUserGroupsViaToken()");
                    _logManager.WriteError(aEx);
                }

                // Set even after the caught failures above.
                LoadComplete = true;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Given a user, retrieves the name of the user's primary ID.
        /// </summary>
        /// <param name="aEntry">The user object whose ID to retrieve.</param>
        /// <param name="aDomainEntry">The domain entry the object was retrieved from (or <c>null</c>).
        /// If passed, is used for the searcher instance.</param>
        /// <returns>Name of the supplied user's primary group.</returns>
        private string GetPrimaryGroup(DirectoryEntry aEntry, DirectoryEntry aDomainEntry)
        {
            // A missing primaryGroupID or objectSid throws here; GetUserAdFields catches it after
            // the plain fields are already cached.
            int    pGroupID             = (int) aEntry.Properties["primaryGroupID"].Value;
            byte[] lObjectSid           = (byte[]) aEntry.Properties["objectSid"].Value;
            var    lPrimaryGroupSidHex  = new StringBuilder();
            // The group SID is the user SID with its last four bytes, the RID, replaced. Each kept
            // byte is written as a backslash-hex escape, the form a binary value takes in an LDAP
            // filter.
            for (uint i = 0; i < lObjectSid.Length - 4; ++i) lPrimaryGroupSidHex.AppendFormat("\\{0:x2}", lObjectSid[i]);
            // Writes primaryGroupID little-endian, lowest byte first. Example: 513 is 0x201; 513 &
            // 0xFF gives \01, shifting gives 2 → \02, then \00 and \00.
            for (uint i = 0; i < 4; ++i)
            {
                lPrimaryGroupSidHex.AppendFormat("\\{0:x2}", pGroupID & 0xFF);
                pGroupID = pGroupID >> 8;
            }

            DirectorySearcher lSearcher = new DirectorySearcher();
            // Without a domain entry the searcher keeps its default search root.
            if (aDomainEntry != null)
            {
                lSearcher.SearchRoot = aDomainEntry;
            }

            lSearcher.Filter = "(&(objectCategory=Group)(objectSID=" + lPrimaryGroupSidHex.ToString() + "))";
            lSearcher.PropertiesToLoad.Add("distinguishedName");

            SearchResult lResult = lSearcher.FindOne();
            // FindOne returns null when nothing matches, and dn then stays null.
            string       dn      = lResult?.Properties["distinguishedName"][0].ToString();
            string[]     parts   = dn?.Split(',');

            // Split always returns at least one element, so the else branch runs only when dn is
            // null, and the method returns null.
            if (parts != null && parts.Length > 0)
            {
                // Keeps the first RDN without its prefix: "CN=Domain Users,CN=Users,DC=corp" gives
                // "Domain Users".
                return parts[0].Replace("CN=", "");
            }
            else
            {
                return dn;
            }
        }

        /// <summary>
        /// Get the user that's logged on
        /// To be used for connection to Active Directory
        /// </summary>
        /// <returns>Active Directory user</returns>
        private string GetUser()
        {
            // A configured user, when not null or empty, replaces the process environment user
            // name in the sAMAccountName search. The group list does not use this value.
            if (!string.IsNullOrEmpty(_activeDirectoryManagerConfig.CurrentUser))
            {
                return _activeDirectoryManagerConfig.CurrentUser;
            }

            return _computerInfo.EnvironmentUserName;
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty input come back unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var escaped = new StringBuilder();

            // Rewrites each character special in LDAP filter values as a backslash and two hex
            // digits, so "a*b(c)" becomes "a\2ab\28c\29". Working one character at a time keeps an
            // escaped backslash from being escaped twice.
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Get the referralChasing property that was set by the config
        /// </summary>
        /// <returns></returns>
        private ReferralChasingOption GetReferralChasing()
        {
            // With nothing configured, referrals of every kind are chased.
            if (_activeDirectoryManagerConfig.ReferralChasing.HasValue)
            {
                return _activeDirectoryManagerConfig.ReferralChasing.Value;
            }

            // default value
            return ReferralChasingOption.All;
        }

        /// <summary>
        /// Creates a DirectoryEntry object for the path using username and password if it exists
        /// Expects a relative paths
        /// </summary>
        /// <param name="path">i.e <DC=CORP,DC=EXAMPLE/path>  This part: LDAP://dc01.corp.example/<DC=CORP,DC=EXAMPLE/path></param>
        /// <returns></returns>
        private DirectoryEntry BuildRelativeDirectoryEntry(string path)
        {
            DirectoryEntry directoryEntry;

            if (!string.IsNullOrEmpty(_activeDirectoryManagerConfig.Server))
            {
                directoryEntry = new DirectoryEntry("LDAP://" + _activeDirectoryManagerConfig.Server + "/" + path,
                                                    _activeDirectoryManagerConfig.ServerUsername,
                                                    _activeDirectoryManagerConfig.ServerPassword);
            }
            else
            {
                directoryEntry = new DirectoryEntry("LDAP://" + path);
            }

            return directoryEntry;
        }

        /// <summary>
        /// Builds a directory entry for an un-modified directory path using username and password if it exists
        /// Expects a full path.
        /// </summary>
        /// <param name="path">i.e "LDAP://dc01.corp.example/<DC=CORP,DC=EXAMPLE/path>"</param>
        /// <returns></returns>
        private DirectoryEntry BuildDirectoryEntry(string path)
        {
            DirectoryEntry directoryEntry;

            // The path already names its host. Credentials are still attached only when a server
            // is configured, matching the relative builder.
            if (!string.IsNullOrEmpty(_activeDirectoryManagerConfig.Server))
            {
                directoryEntry = new DirectoryEntry(path,
                                                    _activeDirectoryManagerConfig.ServerUsername,
                                                    _activeDirectoryManagerConfig.ServerPassword);
            }
            else
            {
                directoryEntry = new DirectoryEntry(path);
            }

            return directoryEntry;
        }

        private static string GetProperty(DirectoryEntry directoryEntry, string propertyName)
        {
            // Returns only the first value, so a multi-valued attribute loses the rest. A missing
            // attribute yields an empty string rather than null.
            if (directoryEntry.Properties.Contains(propertyName))
            {
                return directoryEntry.Properties[propertyName][0].ToString();
            }

            return string.Empty;
        }

        private void GetUserGroupsViaToken(bool addEntriesWithoutTheirDomainPrefix = false)
        {
            // Uses the token of the running process, not GetUser(), so configuring CurrentUser
            // changes the attributes read but not the groups.
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();

            _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserGroupsViaToken");
            _logManager.WriteDebug($"windowsIdentity : {windowsIdentity}");
            _logManager.WriteDebug($"addEntriesWithoutTheirDomainPrefix : {addEntriesWithoutTheirDomainPrefix}");

            // Cleared before any work so that if anything below throws before
            // BuildUserGroupsFromSids sets it, the flag stays false.
            _userGroupsComplete = false;

            IdentityReferenceCollection groups = windowsIdentity.Groups;

            if (groups == null)
            {
                _logManager.WriteWarning("windows identity retrieval returned null group, will not process.");

                // still unknown groups
                _userGroups = null;

                _logManager.WriteDebug("Stop ActiveDirectoryManager.GetUserGroupsViaToken");

                return;
            }

            var securityIdentifiers = new List<SecurityIdentifier>();

            foreach (IdentityReference reference in groups)
            {
                // Entries that are not already SecurityIdentifier instances are parsed from their
                // string form; a value that does not parse throws out to Load's handlers.
                securityIdentifiers.Add(reference as SecurityIdentifier ?? new SecurityIdentifier(reference.ToString()));
            }

            BuildUserGroupsFromSids(securityIdentifiers, addEntriesWithoutTheirDomainPrefix);

            _logManager.WriteDebug($"Stop ActiveDirectoryManager.GetUserGroupsViaToken (complete: {_userGroupsComplete})");
        }

        internal SidResolutionOutcome ResolveSidToGroupName(SecurityIdentifier sid, out string groupName)
        {
            groupName = null;

            try
            {
                // Translating to NTAccount yields "DOMAIN\name" for domain and builtin groups.
                groupName = sid.Translate(typeof(NTAccount)).Value;
                _logManager.WriteDebug($"ActiveDirectoryManager.GetUserGroupsViaToken.sid|groupName : {sid} | {groupName}");

                return SidResolutionOutcome.Resolved;
            }
            catch (IdentityNotMappedException aEx)
            {
                // IdentityNotMappedException is the only exception treated as a permanent absence.
                _logManager.WriteWarning($"sid '{sid}' could not be mapped to a name ({aEx.GetType().Name}: {aEx.Message}); dropping it but treating the list as complete");

                return SidResolutionOutcome.DroppedPermanent;
            }
            catch (Exception aEx)
            {
                // Every other exception counts as transient, whatever its type.
                _logManager.WriteWarning($"sid '{sid}' produced an {aEx.GetType().Name}, with message {aEx.Message}, will not use that sid; marking group resolution incomplete (DC unreachable?)");

                return SidResolutionOutcome.DroppedTransient;
            }
        }

        // addEntriesWithoutTheirDomainPrefix also adds each group without the domain name, such as:
        // with prefix    : DOMAIN X\Domain Admins
        // without prefix : Domain Admins
        internal void BuildUserGroupsFromSids(IEnumerable<SecurityIdentifier> sids, bool addEntriesWithoutTheirDomainPrefix)
        {
            bool anyTransientDrop = false;

            // Keyed by SID string so entries can later be removed by SID. Both copies of a group
            // made by prefix stripping share one key. Duplicate names are kept.
            var domainGroupEntries = new List<KeyValuePair<string, string>>();

            foreach (var sid in sids)
            {
                _logManager.WriteDebug("");

                var resolution = ResolveSidToGroupName(sid, out var groupName);

                if (resolution == SidResolutionOutcome.DroppedTransient)
                {
                    // Our infrastructure failure (DC unreachable, etc.). The group list
                    // we end up with is missing an entry that actually exists, so it
                    // MUST NOT be cached permanently.
                    anyTransientDrop = true;
                    // One transient failure discards the whole list below, including names that
                    // did resolve.
                    continue;
                }

                if (resolution == SidResolutionOutcome.DroppedPermanent)
                {
                    // Source authoritatively told us this SID has no name. Skip it
                    // but let the rest of the list be published.
                    continue;
                }

                domainGroupEntries.Add(new KeyValuePair<string, string>(sid.ToString(), groupName));

                if (addEntriesWithoutTheirDomainPrefix)
                {
                    // Example: "CORP\Domain Admins" has its backslash at index 4, and Remove(0, 5)
                    // leaves "Domain Admins". A name without a backslash is added only once.
                    int domainStripIdx = groupName.IndexOf("\\", StringComparison.Ordinal);

                    if (domainStripIdx >= 0)
                    {
                        domainGroupEntries.Add(new KeyValuePair<string, string>(sid.ToString(), groupName.Remove(0, domainStripIdx + 1)));
                    }
                }
            }

            if (domainGroupEntries.Count > 0)
            {
                // Every entry keyed by the Administrators SID is removed. When prefix stripping is
                // on, both copies of a group share the SID key, so both copies go.
                if (domainGroupEntries.Any(x => x.Key.Equals("S-1-5-32-544", StringComparison.InvariantCultureIgnoreCase)))
                {
                    _logManager.WriteDebug("removing S-1-5-32-544 | BUILTIN\\Administrators from group list, because elevation");
                    domainGroupEntries.RemoveAll(x => x.Key.Equals("S-1-5-32-544", StringComparison.InvariantCultureIgnoreCase));
                }
            }

            // The list is never null here, so the fallback array is unused. An empty list joins to
            // an empty string, not null.
            string newUserGroups  = string.Join("|", domainGroupEntries?.Select(x => x.Value) ?? new string[0]);
            // Example: of three SIDs, one not mapped gives a two-name list with the flag true; one
            // that fails transiently gives null with the flag false.
            _userGroupsComplete = !anyTransientDrop;

            _userGroups = anyTransientDrop ? null : newUserGroups;

            _logManager.WriteDebug($"ActiveDirectoryManager.BuildUserGroupsFromSids complete:{_userGroupsComplete}");
        }

        /// <summary>
        /// Get fields for a particular user
        /// </summary>
        private void GetUserAdFields(IEnumerable<string> fields)
        {
            _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields");

            try
            {
                // RootDSE supplies the default naming context, which becomes the search root.
                DirectoryEntry rootDse = BuildRelativeDirectoryEntry("RootDSE");

                _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields built directory entry RootDSE");


                string defaultNamingContext = rootDse.Properties["defaultNamingContext"].Value.ToString();
                DirectoryEntry directoryRoot = BuildRelativeDirectoryEntry(defaultNamingContext);

                _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields built directory entry defaultNamingContext '" + defaultNamingContext + "'");

                var directorySearcher = new DirectorySearcher(directoryRoot);

                _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields created directory searcher");

                // Disables result caching and allows the client 60 seconds before the search gives
                // up.
                directorySearcher.CacheResults = false;
                directorySearcher.ReferralChasing = GetReferralChasing();
                directorySearcher.ClientTimeout = new TimeSpan(0, 0, 0, 60);
                directorySearcher.Filter = "(&(objectClass=user)(sAMAccountName=" + EscapeLdapFilterValue(GetUser()) + "))";

                _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields set directory searcher properties");


                foreach (var field in fields)
                {
                    directorySearcher.PropertiesToLoad.Add(field);
                }

                _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields added directory searcher properties to load");


                // Created before FindOne, so a search that finds no user still leaves a non-null,
                // possibly empty, cache. GetProperty then does not run Load again for that reason.
                if (_cache == null)
                {
                    _cache = new Dictionary<string, string>();
                }

                var searchResult = directorySearcher.FindOne();

                _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields called directory searcher findone");


                if (searchResult != null)
                {
                    // Rebinds to the found entry's path and reads values through it rather than
                    // from the search result.
                    var user = BuildDirectoryEntry(searchResult.Path);

                    _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields built directory entry '" + searchResult.Path + "'");

                    foreach (var field in fields)
                    {
                        var keyName = field;
                        var propValue = GetProperty(user, field);

                        _logManager.WriteDebug("Start ActiveDirectoryManager.GetUserAdFields get property field '" + field + "'");


                        // Overwrites earlier values, so refetching a field refreshes it.
                        if (_cache.ContainsKey(keyName))
                        {
                            _cache[keyName] = propValue;
                        }
                        else
                        {
                            _cache.Add(keyName, propValue);
                        }

                        _logManager.WriteDebug("ActiveDirectoryManager.GetUserAdFields.key|value : " + keyName + " | " + propValue);
                    }

                    {
                        // Computed after the plain fields. If it throws, the values stored above
                        // stay cached but "primaryGroup" keeps any earlier value.
                        var propValue = GetPrimaryGroup(user, directoryRoot);

                        var keyName = "primaryGroup";

                        if (_cache.ContainsKey(keyName))
                        {
                            _cache[keyName] = propValue;
                        }
                        else
                        {
                            _cache.Add(keyName, propValue);
                        }
                    }
                }
            }
            catch (COMException aEx)
            {
                // Same text match as in Load: the unreachable-domain message is info, anything
                // else an error.
                if (aEx.Message.Trim() == "The specified domain either does not exist or could not be contacted.")
                {
                    _logManager.WriteInfo("ActiveDirectoryManager.GetUserAdFields COMException '" + aEx.Message + "'");
                }
                else
                {
                    _logManager.WriteError("an error occured in ActiveDirectoryManager.GetUserAdFields()");
                    _logManager.WriteError(aEx);
                }
            }
            catch (Exception aEx)
            {
                _logManager.WriteError("an error occured in ActiveDirectoryManager.GetUserAdFields()");
                _logManager.WriteError(aEx);
            }

            _logManager.WriteDebug("End ActiveDirectoryManager.GetUserAdFields");
        }

        #endregion
    }
}
