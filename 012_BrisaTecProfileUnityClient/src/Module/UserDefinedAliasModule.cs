/*
 * Builds a table that maps "$$"-prefixed alias names to values read from the current user's
 * directory entry, then substitutes those values into strings. Load first checks that at least one
 * alias passes its filter. It then runs the whole batch through the module error handler: each
 * alias is filtered again, resolved either from the parsed display name or from a translated
 * directory attribute, optionally cut to a substring, and stored or removed. Replace rewrites
 * input with whatever mappings Load has stored, so it changes nothing until Load has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Model;
using BrisaTec.ProfileUnity.Client.Framework.DirectoryServices;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
namespace BrisaTec.ProfileUnity.Client.Module
{
    /// <summary>
    ///     This class houses the logic to process all user-defined aliases and load them into the alias table.
    /// </summary>
    internal class UserDefinedAliasModule : IUserDefinedAliasModule
    {
        /// <summary>
        /// Keys are "$$" plus the alias name. A value may be null when a new alias resolved to
        /// nothing; Replace skips those entries. A later load of the same name overwrites or
        /// removes the entry.
        /// </summary>
        private readonly Dictionary<string, string> _aliasMappings = new Dictionary<string, string>();
        private readonly IActiveDirectoryManager _activeDirectoryManager;
        private readonly IFilterModule _filterModule;
        private readonly ILogManager _logManager;
        private readonly IModuleErrorHandler _moduleErrorHandler;

        /// <summary>
        ///     Ctor. Do not event perform a minor amount of work in the ctor. The object graph needs to be constructed and at that
        ///     point we'll continue work.
        /// </summary>
        public UserDefinedAliasModule(
            ILogManager logManager,
            IFilterModule filterModule,
            IActiveDirectoryManager activeDirectoryManager,
            IModuleErrorHandler moduleErrorHandler)
        {
            _logManager = logManager;
            _filterModule = filterModule;
            _activeDirectoryManager = activeDirectoryManager;
            _moduleErrorHandler = moduleErrorHandler;
        }

        /// <inheritdoc />
        public virtual void Load(IList<UserDefinedAlias> userDefinedAliases)
        {
            // An empty list, or one in which no alias passes its filter, returns here without
            // touching the mappings or calling the error handler.
            if (!ShouldLoadBePerformed(userDefinedAliases)) return;
            // The whole batch is one delegate under the UserDefinedAliases module, so an exception
            // from one alias stops the aliases after it in the list from being processed.
            _moduleErrorHandler.Handle(Model.Module.UserDefinedAliases, () => ProcessLoad(userDefinedAliases));
        }

        /// <inheritdoc />
        public virtual string Replace(string inputString)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(inputString)) return inputString;
            foreach (var alias in _aliasMappings)
            {
                var aliasKey = alias.Key;
                var stringValue = alias.Value;
                if (stringValue == null) continue;
                // Every key starts with "$$", which a regular expression would read as end-of-line
                // anchors, so those two dollar signs are escaped. The rest of the alias name is
                // used as a pattern as it stands.
                var regexSafeKey = aliasKey.Replace("$$", "\\$\\$");
                // This case-insensitive containment test avoids building a Regex when the key is
                // absent. The match below is also case-insensitive, so "$$Dept" and "$$DEPT" both
                // resolve to the same value.
                if (inputString.IndexOf(aliasKey, StringComparison.OrdinalIgnoreCase) < 0) continue;
                // Each mapping is applied to the string already rewritten by earlier mappings, so
                // a value that itself contains another key can be expanded by a later entry.
                inputString = new Regex(regexSafeKey, RegexOptions.IgnoreCase).Replace(inputString, stringValue);
            }

            return inputString;
        }

        /// <summary>
        ///     Executes a quick investigation to determine if the load should be performed at all.
        /// </summary>
        private bool ShouldLoadBePerformed(IEnumerable<UserDefinedAlias> userDefinedAliases)
        {
            // Any stops at the first alias whose filter passes. The filters are evaluated again,
            // one by one, inside ProcessLoad.
            return userDefinedAliases.Any(x => _filterModule.Process(x.Filter));
        }

        /// <summary>
        ///     Runs a series of post-load checks against all populated mappings to ensure the data is valid.
        /// </summary>
        [Log(Level = MessageLevel.Debug)]
        protected virtual void ProcessLoad(IList<UserDefinedAlias> userDefinedAliases)
        {
            _logManager.WriteInfo("UserDefinedAliasModule.ProcessLoad start");
            // Aliases are applied in list order, so when two entries share a name, the later one
            // decides the final mapping.
            foreach (var alias in userDefinedAliases) ProcessLoad(alias);
            _logManager.WriteDebug("Alias Mappings =");
            // The complete table is dumped at debug level only after every alias has been
            // processed.
            foreach (var alias in _aliasMappings) _logManager.WriteDebug("   " + alias.Key + " " + alias.Value);

            _logManager.WriteInfo("UserDefinedAliasModule.ProcessLoad end");
        }

        /// <summary>
        ///     Processes a single user-defined alias, if it should be processed, and loads it into the internal mapping table.
        /// </summary>
        [Log(Args = true)]
        protected virtual void ProcessLoad(UserDefinedAlias userDefinedAlias)
        {
            // standard filter check
            if (!_filterModule.Process(userDefinedAlias.Filter))
            {
                // A filtered-out alias leaves any existing mapping for its name untouched.
                _logManager.WriteDebug("Filter == false, will not process");
                return;
            }

            // grab value from active directory
            string value;
            // Simple aliases take a part of the parsed displayName. Advanced aliases read the
            // directory attribute that Translate names. Any other type throws, which ends the
            // batch.
            if (userDefinedAlias.AliasType == UserDefinedAliasType.Simple)
                value = GetSimpleAliasValue(userDefinedAlias);
            else if (userDefinedAlias.AliasType == UserDefinedAliasType.Advanced)
                value = _activeDirectoryManager.GetProperty(Translate(userDefinedAlias.AdvancedAliasField));
            else throw new Exception("unexpected AliasType " + userDefinedAlias.AliasType);

            // optionally parse out the substring
            if (userDefinedAlias.SpecifySubstring && value != null)
            {
                // SubstringBegin is treated as 1-based and SubstringEnd as an inclusive 1-based
                // end. For example, "Jonathan" with begin 2 and end 4 gives subBegin 1 and length
                // 3, yielding "ona".
                var subBegin = userDefinedAlias.SubstringBegin - 1;
                var subEnd = userDefinedAlias.SubstringEnd;
                // The value is left whole when SubstringBegin is below 1, when begin comes after
                // end, or when begin lies past the last character.
                if (subBegin <= subEnd && subBegin >= 0 && subEnd >= 0 && subBegin < value.Length)
                {
                    // An end at or beyond the value's length takes everything from subBegin
                    // onward. For example, "Jonathan" with begin 6 and end 20 gives "han".
                    if (subEnd < value.Length)
                        value = value.Substring(subBegin, subEnd - subBegin);
                    else
                        value = value.Substring(subBegin);
                }
            }

            // store value into distionary
            var key = "$$" + userDefinedAlias.AliasName;
            // A name seen before is overwritten with a non-null value, or removed when the value
            // is null, so Replace stops substituting it.
            if (_aliasMappings.ContainsKey(key))
            {
                if (value != null)
                    _aliasMappings[key] = value;
                else
                    _aliasMappings.Remove(key);
            }
            else
            {
                // A first-time name is added even when its value is null; Replace skips such
                // entries.
                _aliasMappings.Add(key, value);
            }
        }

        /// <summary>
        ///     Parses out the requested simple field from AD for the user's name and returns the result as a string.
        /// </summary>
        private string GetSimpleAliasValue(UserDefinedAlias userDefinedAlias)
        {
            if (userDefinedAlias.AliasType != UserDefinedAliasType.Simple) throw new InvalidOperationException();
            // A missing displayName is treated as empty. It splits into no parts, so every name
            // part stays null.
            var displayName = _activeDirectoryManager.GetProperty("displayName") ?? string.Empty;
            string firstname = null;
            string lastName = null;
            string middleinitial = null;
            if (userDefinedAlias.NameFormat == UserDefinedAliasNameFormatType.FirstMiddleLast)
            {
                // The split is on spaces with empty entries dropped. Only a name of exactly two
                // words sets first and last name, and the middle stays null.
                var cnParts = displayName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (cnParts.Length == 2)
                {
                    firstname = cnParts[0];
                    lastName = cnParts[1];
                }
            }
            else if (userDefinedAlias.NameFormat == UserDefinedAliasNameFormatType.FirstMiddleLast)
            {
                var cnParts = displayName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (cnParts.Length == 3)
                {
                    firstname = cnParts[0];
                    middleinitial = cnParts[1];
                    lastName = cnParts[2];
                }
            }
            else if (userDefinedAlias.NameFormat == UserDefinedAliasNameFormatType.LastFirst)
            {
                // For "Smith, John" the parts are "Smith," and "John". The comma is stripped,
                // giving a last name of "Smith" and a first name of "John".
                var cnParts = displayName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (cnParts.Length == 2)
                {
                    lastName = cnParts[0].Replace(",", "");
                    firstname = cnParts[1];
                }
            }
            else if (userDefinedAlias.NameFormat == UserDefinedAliasNameFormatType.LastFirstMiddle)
            {
                // Exactly three words are required. For example, "Smith, John Q" gives last name
                // "Smith", first name "John" and middle "Q".
                var cnParts = displayName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (cnParts.Length == 3)
                {
                    lastName = cnParts[0].Replace(",", "");
                    firstname = cnParts[1];
                    middleinitial = cnParts[2];
                }
            }
            else
            {
                // Any NameFormat not matched above throws before a field is chosen.
                throw new Exception("unexpected NameFormat " + userDefinedAlias.NameFormat);
            }

            // The chosen part is returned as is. It may be null when the display name did not have
            // the expected word count, and that null later skips the substring step and removes or
            // stores a null mapping.
            if (userDefinedAlias.SimpleAliasField == UserDefinedAliasSimpleFieldType.FirstName)
            {
                return firstname;
            }

            if (userDefinedAlias.SimpleAliasField == UserDefinedAliasSimpleFieldType.LastName)
            {
                return lastName;
            }

            if (userDefinedAlias.SimpleAliasField == UserDefinedAliasSimpleFieldType.MiddleName)
            {
                return middleinitial;
            }

            throw new Exception("unexpected SimpleAliasField " + userDefinedAlias.SimpleAliasField);
        }

        /// <summary>
        ///     Performs an lookup for the expected value into the Directory Services.
        /// </summary>
        internal static string Translate(UserDefinedAliasAdvancedFieldType fieldType)
        {
            // Each field maps to a directory attribute name. Some of these are short schema names:
            // "sn" is the surname, "l" the locality used for City, "st" the state and "co" the
            // country name. A field with no case here throws.
            switch (fieldType)
            {
                case UserDefinedAliasAdvancedFieldType.FirstName:
                    return "givenName";
                case UserDefinedAliasAdvancedFieldType.Initials:
                    return "initials";
                case UserDefinedAliasAdvancedFieldType.LastName:
                    return "sn";
                case UserDefinedAliasAdvancedFieldType.DisplayName:
                    return "displayName";
                case UserDefinedAliasAdvancedFieldType.Description:
                    return "description";
                case UserDefinedAliasAdvancedFieldType.Office:
                    return "physicalDeliveryOfficeName";
                case UserDefinedAliasAdvancedFieldType.TelephoneNumberWork:
                    return "telephoneNumber";
                case UserDefinedAliasAdvancedFieldType.Email:
                    return "mail";
                case UserDefinedAliasAdvancedFieldType.WebPage:
                    return "wWWHomePage";
                case UserDefinedAliasAdvancedFieldType.Street:
                    return "streetAddress";
                case UserDefinedAliasAdvancedFieldType.PoBox:
                    return "postOfficeBox";
                case UserDefinedAliasAdvancedFieldType.City:
                    return "l";
                case UserDefinedAliasAdvancedFieldType.StateProvince:
                    return "st";
                case UserDefinedAliasAdvancedFieldType.ZipPostalCode:
                    return "postalCode";
                case UserDefinedAliasAdvancedFieldType.CountryRegion:
                    return "co";
                case UserDefinedAliasAdvancedFieldType.TelephoneNumberHome:
                    return "homePhone";
                case UserDefinedAliasAdvancedFieldType.TelephoneNumberPager:
                    return "pager";
                case UserDefinedAliasAdvancedFieldType.TelephoneNumberMobile:
                    return "mobile";
                case UserDefinedAliasAdvancedFieldType.TelephoneNumberFax:
                    return "facsimileTelephoneNumber";
                case UserDefinedAliasAdvancedFieldType.TelephoneNumberIpPhone:
                    return "ipPhone";
                case UserDefinedAliasAdvancedFieldType.Notes:
                    return "info";
                case UserDefinedAliasAdvancedFieldType.Title:
                    return "title";
                case UserDefinedAliasAdvancedFieldType.Department:
                    return "department";
                case UserDefinedAliasAdvancedFieldType.Company:
                    return "company";
                case UserDefinedAliasAdvancedFieldType.UserPrincipalName:
                    return "userPrincipalName";
                default:
                    throw new Exception("unexpected UserDefinedAliasAdvancedFieldType " + fieldType);
            }
        }
    }
}
