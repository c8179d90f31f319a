/*
 * Shared helpers that the legacy readers use to turn config lines into model values. Lines are
 * picked by prefix, and the text after the first " = " is split on the quote-comma-quote
 * separator. Every piece is then trimmed of outer quotes and spaces and has two placeholder tokens
 * replaced. Converters map these strings to enums, flags, numbers and dates. GetFilter resolves a
 * filter reference against the filters already placed in Configuration.Filters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader
{
    internal abstract class ModuleReaderBase
    {
        protected static readonly Filter FilterDisabled;
        /// <summary>
        /// GetFilter returns this for the references "" and "1" when no parsed filter matches.
        /// </summary>
        protected static readonly Filter FilterGlobalSettings;

        /// <summary>
        /// Builds a fixed filter with id "-2" and one Username-is-null rule. GetFilter returns it
        /// for the reference "2" when no parsed filter matches.
        /// </summary>
        static ModuleReaderBase()
        {
            FilterDisabled = new Filter { Id = (-2).ToString(CultureInfo.InvariantCulture), MachineClasses = MachineClassFlag.Desktop, OperatingSystems = OperatingSystemFlag.Win2000, Connections = ConnectionFlag.RdpSession, RuleAggregate = FilterRuleAggregateType.And };
            FilterDisabled.FilterRules.Add(new FilterRule());
            FilterDisabled.FilterRules[0].ConditionType = FilterConditionType.Username;
            FilterDisabled.FilterRules[0].MatchType = FilterMatchType.Is;
            FilterDisabled.FilterRules[0].Value = null;
        }

        protected ModuleReaderBase(string[] configFileLines, Configuration configuration)
        {
            ConfigFileLines = configFileLines;
            Configuration = configuration;
        }

        protected string[] ConfigFileLines { get; }
        protected Configuration Configuration { get; }

        /// <summary>
        /// Returns one string array per matching line, in file order. One character is cut from
        /// each end of the value, so it must be quoted: = "1", "2" yields 1 and 2.
        /// </summary>
        protected static List<string[]> Pieces(string fullLineIdentifier, string[] findIn)
        {
            var foundLines = findIn.Where(x => x.StartsWith(fullLineIdentifier)).ToArray();
            var values = new List<string[]>();
            foreach (var foundLine in foundLines)
            {
                // When " = " is missing, IndexOf gives -1, so index becomes 2 and the value starts
                // at the line's third character.
                var index = foundLine.IndexOf(" = ", StringComparison.Ordinal) + 3;
                var value = foundLine.Substring(index, foundLine.Length - index);

                value = value.Substring(1, value.Length - 2);
                var pieces = value.Split(new[] {"\", \""}, StringSplitOptions.None);
                for (var i = 0; i < pieces.Length; i++)
                    pieces[i] = ScrubString(pieces[i]);
                values.Add(pieces);
            }

            return values;
        }

        /// <summary>
        /// Splits the pieces.
        /// </summary>
        /// <param name="fullLineIdentifier">The full line identifier.</param>
        /// <param name="findIn">The find in.</param>
        /// <param name="identifierAsDefault">
        /// if the line has no index
        /// <code>$scriptstart_filter_azureobjectchain = 1|2, 1|7, 1|1, 1|7, 1|3|5, 1|8</code>
        /// it will be marked as default filter, and will apply to all filters
        /// </param>
        /// <returns></returns>
        protected static IDictionary<int, string[]> PiecesIndexed(string fullLineIdentifier, string[] findIn, out bool identifierAsDefault)
        {
            var foundLines = findIn.Where(x => x.StartsWith(fullLineIdentifier)).ToArray();

            var values = new Dictionary<int, string[]>();
            identifierAsDefault = false;
            var hasIndexedIdentifier = false;
            foreach (var foundLine in foundLines)
            {
                var indexOfEquals = foundLine.IndexOf(" = ", StringComparison.Ordinal);
                var index = indexOfEquals + 3;
                var foundLinePrefix = foundLine.Substring(0, indexOfEquals + 1);

                int key;
                // The key is the text after the last underscore before " = ".
                // $scriptstart_filter_secret_2 gives key 2, while $scriptstart_filter_secret fails
                // to parse, leaves key 0 and marks the line as default.
                var isNumber = int.TryParse(foundLinePrefix.Substring(foundLinePrefix.LastIndexOf('_') + 1).Trim(), out key);
                if (!isNumber)
                    identifierAsDefault = true;
                else
                    hasIndexedIdentifier = true;

                // remove \" at the start and at the end
                var value = foundLine.Substring(index, foundLine.Length - index);
                // Unlike Pieces, quotes are stripped only when present, so an unquoted value is
                // kept whole.
                if (value.StartsWith("\""))
                {
                    value = value.Substring(1);
                    if (value.EndsWith("\""))
                        value = value.Substring(0, value.Length - 1);
                }

                var pieces = value.Split(new[] {"\", \""}, StringSplitOptions.None);

                for (var i = 0; i < pieces.Length; i++)
                    pieces[i] = ScrubString(pieces[i]);

                // For each key the first line wins, and lines whose first piece is empty are
                // skipped. An unindexed line and an indexed _0 line both use key 0, and whichever
                // comes first is kept.
                if (!values.ContainsKey(key) && pieces.Length != 0 && pieces[0] != null && pieces[0].Length > 0)
                    values.Add(key, pieces);
            }

            // Any indexed line cancels the default flag, so a mix of indexed and unindexed lines
            // is treated as indexed.
            if (hasIndexedIdentifier)
                identifierAsDefault = false;

            return values;
        }

        /// <summary>
        /// Unlike Pieces, the outer quotes stay on and ScrubString removes them per piece: "a", "b"
        /// splits into "a and b", which scrub to a and b.
        /// </summary>
        protected static List<string[]> CommaSeparatedPieces(string fullLineIdentifier, string[] findIn)
        {
            var foundLines = findIn.Where(x => x.StartsWith(fullLineIdentifier)).ToArray();
            var values = new List<string[]>();
            foreach (var foundLine in foundLines)
            {
                var index = foundLine.IndexOf(" = ", StringComparison.Ordinal) + 3;
                var value = foundLine.Substring(index, foundLine.Length - index);

                var pieces = value.Split(new[] {"\", \""}, StringSplitOptions.None);
                for (var i = 0; i < pieces.Length; i++)
                    pieces[i] = ScrubString(pieces[i]);
                values.Add(pieces);
            }

            return values;
        }

        /// <summary>
        /// Trims quotes and spaces from both ends, then turns one fixed token back into a double
        /// quote and another into CRLF. These are characters that a one-line, quote-delimited value
        /// cannot hold literally.
        /// </summary>
        protected static string ScrubString(string input)
        {
            return input.TrimStart('"', ' ').TrimEnd('"', ' ').Replace(@"41527175-98F9-47A8-BDE7-A2663D473028", "\"").Replace(@"D64E024A-54AE-41DB-9E92-E9C546721462", "\r\n");
        }

        /// <summary>
        /// Numeric references are one-based, so "3" looks for Id "2", while other text is compared
        /// to Id directly. The fixed fallbacks apply only when nothing matches, and any other
        /// unmatched value yields null.
        /// </summary>
        protected Filter GetFilter(string value)
        {
            Filter filter = null;
            if (!string.IsNullOrEmpty(value))
            {
                int valueAsInt;

                if (int.TryParse(value, out valueAsInt))
                    filter = Configuration.Filters.FirstOrDefault(filter1 => filter1.Id == (valueAsInt - 1).ToString(CultureInfo.InvariantCulture));
                else
                    filter = Configuration.Filters.FirstOrDefault(filter1 => filter1.Id == value);
            }

            if (filter == null)
            {
                if (value == "")
                    filter = FilterGlobalSettings;
                else if (value == "1")
                    filter = FilterGlobalSettings;
                else if (value == "2")
                    filter = FilterDisabled;
            }

            return filter;
        }

        /// <summary>
        /// Empty or null input yields 0, and a number goes through ConvertToCurrent for the target
        /// type. Any other text is parsed as an enum member name, which throws if no member has
        /// that name.
        /// </summary>
        protected static TEnum GetEnum<TEnum>(string value)
        {
            var type = typeof(TEnum);

            object enumValue;

            if (string.IsNullOrEmpty(value))
                enumValue = 0;
            else
            {
                if (int.TryParse(value, out var intValue))
                    enumValue = intValue.ConvertToCurrent(type);
                else
                    enumValue = Enum.Parse(type, value);
            }

            return (TEnum) enumValue;
        }

        /// <summary>
        /// Only the exact string "1" is true. "0", "true", empty and null are all false.
        /// </summary>
        protected static bool GetBool(string value)
        {
            var boolValue = value == "1";
            return boolValue;
        }

        /// <summary>
        /// ORs valueToAdd in when the flag string is "1": current 4 with add 2 gives 6, and any
        /// other string returns 4 unchanged.
        /// </summary>
        protected static int GetEnumFlag(string value, int currentValue, int valueToAdd)
        {
            var boolValue = GetBool(value);
            if (!boolValue)
                return currentValue;

            return currentValue | valueToAdd;
        }

        /// <summary>
        /// Null or empty gives 0. Other text goes to int.Parse with the current culture and throws
        /// if it is not an integer.
        /// </summary>
        protected static int GetInt32(string value)
        {
            int integerValue;

            if (string.IsNullOrEmpty(value))
                integerValue = 0;
            else
                integerValue = int.Parse(value);

            return integerValue;
        }

        /// <summary>
        /// Follows the same rule as GetInt32, so the decimal separator follows the current culture.
        /// </summary>
        protected static decimal GetDecimal(string value)
        {
            if (!string.IsNullOrEmpty(value))
                return decimal.Parse(value);
            return 0M;
        }

        /// <summary>
        /// Tries the invariant culture first and falls back to the current culture if that throws.
        /// A value that neither culture accepts throws from the second parse, and null or empty
        /// gives null.
        /// </summary>
        protected static DateTime? GetDateTimeNullable(string value)
        {
            DateTime? datetimeValue;
            try
            {
                datetimeValue = string.IsNullOrEmpty(value) ? null : DateTime.Parse(value, CultureInfo.InvariantCulture) as DateTime?;
            }
            catch
            {
                datetimeValue = string.IsNullOrEmpty(value) ? null : DateTime.Parse(value) as DateTime?;
            }

            return datetimeValue;
        }
    }
}
