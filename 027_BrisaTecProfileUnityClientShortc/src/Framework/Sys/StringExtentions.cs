using System;
using System.Collections.Generic;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys
{
    /// <summary>
    ///     Various helper extention methods for System.String.
    /// </summary>
    public static class StringExtentions
    {
        /// <summary>
        ///     Indicates whether a specified string is null, empty, or consists only of white-space characters.
        /// </summary>
        /// <param name="value">A <see cref="string" />.</param>
        /// <returns>
        ///     true if the value parameter is null or System.String.Empty, or if value consists exclusively of white-space
        ///     characters.
        /// </returns>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        ///     Wraps roundtrip command line arguments in double quotes outside the existing quotes.
        /// </summary>
        /// <param name="value">A <see cref="string" />.</param>
        /// <returns>A <see cref="string" />.</returns>
        public static string DoubleQuote(this string value)
        {
            // Null stays null, so callers can quote optional values without checking first.
            if (value == null)
            {
                return null;
            }

            var builder = new StringBuilder();

            // Quotes are only added on a side that lacks one, so an already quoted value is not
            // quoted twice.
            if (!value.StartsWith("\""))
            {
                builder.Append("\"");
            }

            builder.Append(value);

            if (!value.EndsWith("\""))
            {
                builder.Append("\"");
            }

            return builder.ToString();
        }
        

        /// <summary>
        ///    Case insensitive search for a pattern.
        /// </summary>
        /// <param name="value">A <see cref="string" />.</param>
        /// <param name="find">String pattern to search for.</param>
        /// <returns>A <see cref="bool" />.</returns>
        public static bool ContainsIgnoreCase(this string value, string find)
        {
            // Two nulls count as a match; only one null never matches.
            if (value == null && find == null)
            {
                return true;
            }

            if (value == null)
            {
                return false;
            }

            if (find == null)
            {
                return false;
            }

            return value.IndexOf(find, 0, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        ///     Replaces first pattern found case insensitively.
        /// </summary>
        /// <param name="value">A <see cref="string" />.</param>
        /// <param name="find">String pattern to search for.</param>
        /// <param name="replace">String pattern to replace with.</param>
        /// <returns>A <see cref="string" />.</returns>
        public static string ReplaceIgnoreCase(this string value, string find, string replace)
        {
            if (value == null)
            {
                return null;
            }

            // A null pattern yields null, not the original value, unlike ReplacePieceThatContains.
            if (find == null)
            {
                return null;
            }

            int index = value.IndexOf(find, 0, StringComparison.OrdinalIgnoreCase);

            if (index < 0)
            {
                return value;
            }

            int findLength = find.Length;
            string part1 = value.Substring(0, index);
            // Only the first match is replaced; a null replace is concatenated as empty, so the
            // match is removed.
            string part2 = value.Substring(index + findLength);

            return part1 + replace + part2;
        }

        /// <summary>
        ///     Adds a pieces to the end of a character separated string.
        /// </summary>
        public static string AddPiece(this string value, char separator, string newPiece)
        {
            // Returns null only when both are null; a null value with a piece returns just the
            // piece.
            if (value == null && newPiece == null)
            {
                return null;
            }

            var newValue = new StringBuilder(value);

            if (newPiece != null)
            {
                // No separator is added when the value is empty or already ends with one, e.g.
                // "a;" + "b" gives "a;b".
                if (!string.IsNullOrEmpty(value) && !value.EndsWith(separator.ToString()))
                {
                    newValue.Append(separator);
                }

                newValue.Append(newPiece);
            }

            return newValue.ToString();
        }


        /// <summary>
        ///     Replaces first piece that contains specified pattern in a character separated string.
        /// </summary>
        public static string ReplacePieceThatContains(this string value, char separator, string find, string replace,
            StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
        {
            if (value == null)
            {
                return null;
            }

            if (find == null)
            {
                // A null pattern leaves the string unchanged.
                return value;
            }

            string[] pieces = value.Split(separator);
            var newValue = new StringBuilder();
            bool appendedOnce = false;

            foreach (string piece in pieces)
            {
                // Every piece containing the pattern is replaced, not just the first; a null
                // replace drops those pieces entirely.
                string newPiece = piece.IndexOf(find, comparisonType) >= 0
                    ? replace
                    : piece;

                if (newPiece != null)
                {
                    // The separator is written before each piece except the first kept one, so
                    // dropped pieces leave no doubled separators.
                    if (appendedOnce)
                    {
                        newValue.Append(separator);
                    }

                    newValue.Append(newPiece);
                    appendedOnce = true;
                }
            }

            return newValue.ToString();
        }

        /// <summary>
        ///     Finds the first piece that contains specified pattern in a character separated string.
        /// </summary>
        public static string FindPieceThatContains(this string value, char separator, string find,
            StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
        {
            if (value == null)
            {
                return null;
            }

            if (find == null)
            {
                return null;
            }

            // An empty pattern matches every piece, so the first piece is returned.
            string[] pieces = value.Split(separator);

            foreach (string piece in pieces)
            {
                if (piece.IndexOf(find, comparisonType) >= 0)
                {
                    return piece;
                }
            }

            return null;
        }

        /// <summary>
        ///     Removes duplicates of each separated piece.
        /// </summary>
        public static string RemoveDuplicatePieces(this string value, char separator, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
        {
            if (value == null)
            {
                return null;
            }

            var pieces = value.Split(separator);

            var newPieces = new List<string>();

            var newValue = new StringBuilder();
            bool appendedOnce = false;

            foreach (string piece in pieces)
            {
                bool skip = false;

                foreach (string newPiece in newPieces)
                {
                    // Comparison is case-insensitive by default, so the first spelling seen is the
                    // one kept.
                    if (newPiece.Equals(piece, comparisonType))
                    {
                        skip = true;
                        break;
                    }
                }

                // Empty pieces are always kept even when repeated, so "a;;b;;a" becomes "a;;b;;".
                if (skip && !string.IsNullOrEmpty(piece))
                {
                    continue;
                }

                if (appendedOnce)
                {
                    newValue.Append(separator);
                }

                newValue.Append(piece);
                newPieces.Add(piece);
                appendedOnce = true;
            }

            return newValue.ToString();
        }
    }
}
