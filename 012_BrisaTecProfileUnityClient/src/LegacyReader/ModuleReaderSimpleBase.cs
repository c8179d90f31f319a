using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Common.Model;

namespace BrisaTec.ProfileUnity.Client.LegacyReader {
    /// <summary>
    /// Base for readers whose section lines each hold one record of quoted, comma-separated values,
    /// with one record turned into one T.
    /// </summary>
    internal abstract class ModuleReaderSimpleBase<T> : ModuleReaderBase where T : new() {
        protected ModuleReaderSimpleBase(string linePrefix, int linePieceCount, String[] configFileLines, Configuration configuration)
            : base(configFileLines, configuration) {
            this.LinePrefix = linePrefix;
            this.LinePieceCount = linePieceCount;

            // The section is every line starting with "$" plus the prefix; the filter is by prefix
            // only, so another module whose name begins with the same text would also be included.
            SectionLines = configFileLines
                .Where(x => x.StartsWith("$" + LinePrefix))
                .ToArray();
        }

        /// <summary>
        /// The portion of the line we use to find the first part of
        /// our value line and subsequent lines containing this
        /// property's values.
        /// </summary>
        protected string LinePrefix { get; }

        /// <summary>
        /// Minimum number of items in the comma-delimited value
        /// text after the equal sign for a line to be read.
        /// </summary>
        protected int LinePieceCount { get; }

        /// <summary>
        /// Lines in the config file dedicated to our module.
        /// </summary>
        protected string[] SectionLines { get; }

        /// <summary>
        /// Without an override every layout counts as correct.
        /// </summary>
        public virtual bool IsCorrectVersion() {
            return true;
        }

        public virtual List<T> Parse() {
            string lineId = "$" + LinePrefix;
            string lineIdAndUnderscore = lineId + "_";
            string lineIdAndField = lineIdAndUnderscore + "field";

            // Value lines are those starting with the prefix and an underscore, except the field
            // line that names the columns.
            string[] valueLines = SectionLines
                .Where(x => x.StartsWith(lineIdAndUnderscore))
                .Where(x => !(x.StartsWith(lineIdAndField)))
                .ToArray();

            List<T> items = new List<T>();

            foreach (string valueLine in valueLines) {
                // Values start three characters after the first " = "; if that text is missing,
                // IndexOf gives -1 and the slice starts at index 2.
                int idx = valueLine.IndexOf(" = ", StringComparison.Ordinal) + 3;
                String restString = valueLine.Substring(idx, valueLine.Length - idx);

                // Removes the outer quotes, so "\"a\", \"b\"" yields a and b after splitting on
                // the quote-comma-quote separator.
                restString = restString.Substring(1, restString.Length - 2);
                string[] restArray = restString.Split(new string[] { "\", \"" }, StringSplitOptions.None);

                for (int i = 0; i < restArray.Length; i++) {
                    restArray[i] = ScrubString(restArray[i]);
                }

                // Lines with fewer values than LinePieceCount are skipped without error; longer
                // lines are passed on, and their extra values are ignored.
                if (restArray.Length >= LinePieceCount) {
                    T item = ArrayToObject(restArray);
                    items.Add(item);
                }
            }

            // Every item is parsed before any is stored.
            AddToConfig(items);

            return items;
        }

        protected List<string[]> Pieces(string lineIdentifier) {
            return Pieces("$" + LinePrefix + "_" + lineIdentifier, SectionLines);
        }

        protected virtual T ArrayToObject(string[] array) {
            return default(T);
        }

        protected virtual void AddToConfig(List<T> items) {
        }
    }
}
