/*
 * String helpers that tolerate null: quoting, case-insensitive search and single replace, and list
 * handling, where a string is split into pieces on a separator character and pieces are appended,
 * replaced, found or deduplicated. MaskUrl hides URL credentials, using a regex first and a plain
 * index search as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public static class StringExtentions
    {
        /// <summary>
        /// As an extension method, this can be called on a null reference, which returns true.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string DoubleQuote(this string value)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            // A quote is added only on a side that lacks one: abc becomes "abc", "abc becomes
            // "abc", and a single quote character is left unchanged.
            if (!value.StartsWith(@""""))
            {
                sb.Append(@"""");
            }
            sb.Append(value);
            if (!value.EndsWith(@""""))
            {
                sb.Append(@"""");
            }
            return sb.ToString();
        }

        public static bool ContainsIgnoreCase(this string value, string find)
        {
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
            // An empty find string matches any non-null value, because IndexOf returns 0 for it.
            return value.IndexOf(find, 0, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string ReplaceIgnoreCase(this string value, string find, string replace)
        {
            if (value == null)
            {
                return null;
            }
            if (find == null)
            {
                return null;
            }
            // Only the first match is replaced: "Foo foo" with FOO replaced by x gives "x foo". A
            // null replace removes the match.
            var start = value.IndexOf(find, 0, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
            {
                return value;
            }
            var findLength = find.Length;
            var left = value.Substring(0, start);
            var right = value.Substring(start + findLength);
            return left + replace + right;
        }

        public static string AddPiece(this string value, char separator, string newPiece)
        {
            if (value == null && newPiece == null)
            {
                return null;
            }
            // A null value starts an empty builder, so null plus "c" returns "c".
            StringBuilder result = new StringBuilder(value);
            if (newPiece != null)
            {
                // No separator is added to an empty value or to one that already ends with it:
                // "a;" plus c gives "a;c", and "a;b" plus c gives "a;b;c".
                if (!string.IsNullOrEmpty(value)
                    && !value.EndsWith(separator.ToString()))
                {
                    result.Append(separator);
                }
                result.Append(newPiece);
            }
            return result.ToString();
        }

        public static string ReplacePieceThatContains(this string value, char separator, string find, string replace, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
        {
            if (value == null)
            {
                return null;
            }
            if (find == null)
            {
                return value;
            }

            var pieces = value.Split(new char[] { separator });
            var combined = new StringBuilder();
            var started = false;
            foreach (var piece in pieces)
            {
                // Every matching piece is replaced. A null replace drops the piece and its
                // separator, so "a;bx;c" with find x gives "a;c".
                var endPiece = (piece.IndexOf(find, comparisonType) >= 0) ? replace : piece;
                if (endPiece != null)
                {
                    if (started) combined.Append(separator);
                    combined.Append(endPiece);
                    started = true;
                }
            }
            return combined.ToString();
        }

        public static string FindPieceThatContains(this string value, char separator, string find, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
        {
            if (value == null)
            {
                return null;
            }
            if (find == null)
            {
                return null;
            }
            var pieces = value.Split(new char[] { separator });
            foreach (var thisPiece in pieces)
            {
                // Returns the first piece that contains find, or null when none does.
                if (thisPiece.IndexOf(find, comparisonType) >= 0)
                {
                    return thisPiece;
                }
            }
            return null;
        }

        public static string RemoveDuplicatePieces(this string value, char separator, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
        {
            if (value == null)
            {
                return null;
            }
            var pieces = value.Split(new char[] { separator });
            var distinctPieces = new List<string>();
            var finalString = new StringBuilder();
            var started = false;
            foreach (var piece in pieces)
            {
                var alreadyPresent = false;
                foreach (var testValue in distinctPieces)
                {
                    if (testValue.Equals(piece, comparisonType))
                    {
                        alreadyPresent = true;
                        break;
                    }
                }
                // Keeps the first occurrence of each piece and every empty piece: with the default
                // ignore-case comparison, "A;b;a;;" becomes "A;b;;".
                if (!alreadyPresent || string.IsNullOrEmpty(piece))
                {
                    if (started) finalString.Append(separator);
                    finalString.Append(piece);
                    distinctPieces.Add(piece);
                    started = true;
                }
            }

            return finalString.ToString();
        }

        /// <summary>
        /// The groups capture the scheme with "://", the text before a colon, the text before an @,
        /// and the rest of the URL.
        /// </summary>
        private static readonly Regex _urlParse = new Regex("((?:.*)://)((?:.*):)(.*)@(.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Replaces the user name and password in a url with the mask.
        /// </summary>
        /// <param name="value">The url.</param>
        /// <param name="mask">The value to mask with. Defaults to `********`.</param>
        public static string MaskUrl(this string value, string mask = "********")
        {
            if (_urlParse.Match(value).Success)
            {
                return _urlParse.Replace(value, "$1" + mask + ":" + mask + "@$4");
            }
            var startSlashes = value.IndexOf("://");
            var atSymbol = value.IndexOf("@");
            if (startSlashes > 0 && atSymbol > startSlashes)
            {
                return value.Substring(0, startSlashes + 3) + mask + ":" + mask + value.Substring(atSymbol);
            }
            return value;

        }
    }
}
