/*
 * Converts in both directions between the client's list of PrivilegeElevation rules and the
 * elevation service's XML policy. Allow rules go to Policy.WhiteList and Deny rules to
 * Policy.BlackList, each as one item that sets exactly one match field. A rule's Child chain
 * becomes nested Path items and is rebuilt from them when reading. Reading returns every WhiteList
 * rule before every BlackList rule, so the original interleaving of Allow and Deny rules is not
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.Module.Elevation
{
    class BrisatecElevationServiceTranslator : IBrisatecElevationServiceTranslator
    {
        /// <summary>
        /// An empty list returns null rather than an empty configuration, so callers must handle
        /// null. A rule whose Action is neither Allow nor Deny aborts the whole translation with an
        /// exception.
        /// </summary>
        public BrisatecElevationServiceXml TranslateToXml(IList<PrivilegeElevation> privilegeElevations)
        {
            var xml = new BrisatecElevationServiceXml();
            if (privilegeElevations.Count == 0)
            {
                return null;
            }

            foreach (var privilegeElevation in privilegeElevations)
            {
                List<BrisatecElevationServicePolicyItemXml> list;
                // list refers to one of the result's own lists, so the Add below fills xml in
                // place.
                if (privilegeElevation.Action == PrivilegeElevationActionType.Allow)
                {
                    list = xml.Policy.WhiteList;
                }
                else if (privilegeElevation.Action == PrivilegeElevationActionType.Deny)
                {
                    list = xml.Policy.BlackList;
                }
                else
                {
                    throw new Exception("unexpected privilegeElevation.Action = " + privilegeElevation.Action);
                }

                var brisatecElevationServicePolicyItemXml = TranslateToXml(privilegeElevation);

                list.Add(brisatecElevationServicePolicyItemXml);
            }

            return xml;
        }

        public List<PrivilegeElevation> TranslateFromXml(BrisatecElevationServiceXml brisatecElevationServiceXml)
        {
            var list = new List<PrivilegeElevation>();

            foreach (var brisatecElevationServicePolicyItemXml in brisatecElevationServiceXml.Policy.WhiteList)
            {
                var privilegeElevation = new PrivilegeElevation();
                list.Add(privilegeElevation);
                privilegeElevation.Action = PrivilegeElevationActionType.Allow;
                TranslateFromXml(brisatecElevationServicePolicyItemXml, privilegeElevation);
            }

            foreach (var brisatecElevationServicePolicyItemXml in brisatecElevationServiceXml.Policy.BlackList)
            {
                var privilegeElevation = new PrivilegeElevation();
                list.Add(privilegeElevation);
                privilegeElevation.Action = PrivilegeElevationActionType.Deny;
                TranslateFromXml(brisatecElevationServicePolicyItemXml, privilegeElevation);
            }

            return list;
        }

        /// <summary>
        /// Regex.Escape escapes every metacharacter, and the chain then undoes the escapes for *,
        /// backslash, # and space and adds escapes for ] and }, which Regex.Escape leaves alone.
        /// For example, C:\Program Files\app*.exe becomes C:\\Program\ Files\\app\*\.exe after
        /// Regex.Escape, and C:\Program Files\app*\.exe after the replacements, so only the dot
        /// stays escaped.
        /// </summary>
        BrisatecElevationServicePolicyItemXml TranslateToXml(PrivilegeElevation privilegeElevation)
        {
            var brisatecElevationServicePolicyItemXml = new BrisatecElevationServicePolicyItemXml();

            var escapedValue = Regex.Escape(privilegeElevation.Value)
                .Replace("\\*", "*")
                .Replace("\\\\", "\\")
                .Replace("\\#", "#")
                .Replace("\\ ", " ")
                .Replace("]", "\\]")
                .Replace("}", "\\}");

            if (privilegeElevation.Match == PrivilegeElevationMatchType.Contains)
            {
                brisatecElevationServicePolicyItemXml.Contains = escapedValue;
            }
            else if (privilegeElevation.Match == PrivilegeElevationMatchType.EndsWith)
            {
                brisatecElevationServicePolicyItemXml.EndsWith = escapedValue;
            }
            else if (privilegeElevation.Match == PrivilegeElevationMatchType.Equals)
            {
                // Equals, Hash and Signed store the raw Value, and TranslateFromXml reads these
                // back without unescaping. The escaped form is used only for the three substring
                // matches.
                brisatecElevationServicePolicyItemXml.Equal = privilegeElevation.Value;
            }
            else if (privilegeElevation.Match == PrivilegeElevationMatchType.Hash)
            {
                brisatecElevationServicePolicyItemXml.Hash = privilegeElevation.Value;
            }
            else if (privilegeElevation.Match == PrivilegeElevationMatchType.Signed)
            {
                brisatecElevationServicePolicyItemXml.Signed = privilegeElevation.Value;
            }
            else if (privilegeElevation.Match == PrivilegeElevationMatchType.StartsWith)
            {
                brisatecElevationServicePolicyItemXml.StartsWith = escapedValue;
            }
            else
            {
                throw new Exception("unexpected privilegeElevation.Match = " + privilegeElevation.Match);
            }

            // A Child becomes a nested Path item, translated recursively with the same escaping,
            // so a chain of n rules yields n nested items.
            if (privilegeElevation.Child != null)
            {
                brisatecElevationServicePolicyItemXml.Path = TranslateToXml(privilegeElevation.Child);
            }

            return brisatecElevationServicePolicyItemXml;
        }

        /// <summary>
        /// Fields are tested in the fixed order Contains, Equal, Hash, StartsWith, EndsWith,
        /// Signed; the first non-empty one sets Match and Value, and any others are ignored. An
        /// item whose fields are all null or empty throws, so a rule with an empty Value cannot be
        /// read back.
        /// </summary>
        static void TranslateFromXml(BrisatecElevationServicePolicyItemXml brisatecElevationServicePolicyItemXml, PrivilegeElevation privilegeElevation)
        {
            if (!string.IsNullOrEmpty(brisatecElevationServicePolicyItemXml.Contains))
            {
                privilegeElevation.Match = PrivilegeElevationMatchType.Contains;
                privilegeElevation.Value = UnescapeRegexValue(brisatecElevationServicePolicyItemXml.Contains);
            }
            else if (!string.IsNullOrEmpty(brisatecElevationServicePolicyItemXml.Equal))
            {
                privilegeElevation.Match = PrivilegeElevationMatchType.Equals;
                privilegeElevation.Value = brisatecElevationServicePolicyItemXml.Equal;
            }
            else if (!string.IsNullOrEmpty(brisatecElevationServicePolicyItemXml.Hash))
            {
                privilegeElevation.Match = PrivilegeElevationMatchType.Hash;
                privilegeElevation.Value = brisatecElevationServicePolicyItemXml.Hash;
            }
            else if (!string.IsNullOrEmpty(brisatecElevationServicePolicyItemXml.StartsWith))
            {
                privilegeElevation.Match = PrivilegeElevationMatchType.StartsWith;
                privilegeElevation.Value = UnescapeRegexValue(brisatecElevationServicePolicyItemXml.StartsWith);
            }
            else if (!string.IsNullOrEmpty(brisatecElevationServicePolicyItemXml.EndsWith))
            {
                privilegeElevation.Match = PrivilegeElevationMatchType.EndsWith;
                privilegeElevation.Value = UnescapeRegexValue(brisatecElevationServicePolicyItemXml.EndsWith);
            }
            else if (!string.IsNullOrEmpty(brisatecElevationServicePolicyItemXml.Signed))
            {
                privilegeElevation.Match = PrivilegeElevationMatchType.Signed;
                privilegeElevation.Value = brisatecElevationServicePolicyItemXml.Signed;
            }
            else
            {
                throw new Exception("unexpected BrisatecElevationServicePolicyItemXml");
            }

            if (brisatecElevationServicePolicyItemXml.Path != null)
            {
                var child = new PrivilegeElevation();
                privilegeElevation.Child = child;
                // Path items carry no action of their own, so each child inherits its parent's
                // Action before recursing.
                child.Action = privilegeElevation.Action;
                TranslateFromXml(brisatecElevationServicePolicyItemXml.Path, child);
            }
        }

        /// <summary>
        /// Removes the backslash from the escapes Regex.Escape adds for . + ? | ( ) ^ $ [ { and
        /// from the \] and \} added when writing. This turns C:\Program Files\app*\.exe back into
        /// C:\Program Files\app*.exe; *, backslash, # and space were never escaped, so they need no
        /// step here.
        /// </summary>
        static string UnescapeRegexValue(string value)
        {
            return value.Replace("\\.", ".")
                .Replace("\\+", "+")
                .Replace("\\?", "?")
                .Replace("\\|", "|")
                .Replace("\\(", "(")
                .Replace("\\)", ")")
                .Replace("\\^", "^")
                .Replace("\\$", "$")
                .Replace("\\[", "[")
                .Replace("\\]", "]")
                .Replace("\\{", "{")
                .Replace("\\}", "}");
        }
    }
}
