using System;
using System.Collections.Generic;
using System.Text;

namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys {
    public static class StringExtentions {

        #region Common String Methods

        /// <summary>
        /// Indicates whether a specified string is null, empty, or consists only of white-space characters.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNullOrWhiteSpace(this string value) {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Returns a double quoted version of the provided string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string DoubleQuote(this string value) {
            if(value == null)
                return null;

            var builder = new StringBuilder();

            // Only adds the quotes that are missing, so an already quoted value is returned
            // unchanged.
            if(!value.StartsWith("\""))
                builder.Append("\"");
            builder.Append(value);
            if(!value.EndsWith("\""))
                builder.Append("\"");

            return builder.ToString();
        }

        /// <summary>
        /// Returns true if the value contains the find (case-insensitive version of IndexOf)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="find"></param>
        /// <returns></returns>
        public static bool ContainsIgnoreCase(this string value, string find) {
            // Two nulls count as a match. A single null on either side never matches.
            if(value == null && find == null)
                return true;

            if(value == null)
                return false;

            if(find == null)
                return false;

            return value.IndexOf(find, 0, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns the value string with the first occurence of find (case-insensitive match) replaced with replace.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="find"></param>
        /// <param name="replace"></param>
        /// <returns></returns>
        public static string ReplaceIgnoreCase(this string value, string find, string replace) {
            if(value == null)
                return null;
            // A null find returns null rather than the original value, unlike
            // ReplacePieceThatContains.
            if(find == null)
                return null;

            int start = value.IndexOf(find, 0, StringComparison.OrdinalIgnoreCase);
            if(start < 0)
                return value;

            int length = find.Length;
            string first = value.Substring(0, start);
            // Removes exactly find.Length chars. For example, "aBc" with find "b" and replace "X"
            // gives "aXc". Only the first match is replaced.
            string last = value.Substring(start + length);

            return first + replace + last;
        }

        /// <summary>
        /// Adds a new string piece to a value and separates with the specified separator value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="separator"></param>
        /// <param name="newPiece"></param>
        /// <returns></returns>
        public static string AddPiece(this string value, char separator, string newPiece) {
            // If only value is null, the builder starts empty, so the result is just newPiece.
            if(value == null && newPiece == null)
                return null;

            var builder = new StringBuilder(value);

            if(newPiece != null) {
                if(!string.IsNullOrEmpty(value)) {
                    // Avoids doubling the separator. "a;" plus "b" gives "a;b", not "a;;b".
                    if(!value.EndsWith(separator.ToString())) {
                        builder.Append(separator);
                    }
                }
                builder.Append(newPiece);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Separates the value into pieces based on separator.  If any of the pieces
        /// contains the find value, it replaces that piece with the replace piece.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="separator"></param>
        /// <param name="find"></param>
        /// <param name="replace"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public static string ReplacePieceThatContains(this string value, char separator, string find, string replace,
                                                      StringComparison comparisonType = StringComparison.OrdinalIgnoreCase) {
            if(value == null)
                return null;

            if(find == null)
                return value;

            var values = value.Split(new char[] { separator });
            var builder = new StringBuilder();
            var addSeparator = false;
            foreach(var iValue in values) {
                // A matched piece becomes replace. If replace is null, the piece is dropped
                // entirely and no separator is added for it.
                var pieceToReplace = iValue.IndexOf(find, comparisonType) >= 0 ? replace : iValue;
                if(pieceToReplace != null)
                {
                    if(addSeparator)
                        builder.Append(separator);
                    builder.Append(pieceToReplace);
                    addSeparator = true;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Separates the string into pieces and returns the first piece containing the find value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="separator"></param>
        /// <param name="find"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public static string FindPieceThatContains(this string value, char separator, string find,
                                                   StringComparison comparisonType = StringComparison.OrdinalIgnoreCase) {
            if(value == null)
                return null;

            if(find == null)
                return null;

            // Empty pieces are included. A find of "" matches the first piece, even if that piece
            // is empty.
            var values = value.Split(new char[] { separator });
            foreach(var iValue in values) {
                if(iValue.IndexOf(find, comparisonType) >= 0)
                    return iValue;
            }
            return null;
        }

        /// <summary>
        /// Split the string on the separator and then remove any duplicate pieces
        /// </summary>
        /// <param name="value"></param>
        /// <param name="separator"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public static string RemoveDuplicatePieces(this string value, char separator,
                                                   StringComparison comparisonType = StringComparison.OrdinalIgnoreCase) {
            if(value == null)
                return null;

            var values = value.Split(new char[] { separator });
            var distinctValues = new List<string>();
            var builder = new StringBuilder();
            var addSeparator = false;
            foreach(var iValue in values) {
                var isDuplicate = false;
                foreach(var iDistinctValue in distinctValues) {
                    if(iDistinctValue.Equals(iValue, comparisonType)) {
                        isDuplicate = true;
                        break;
                    }
                }
                // Empty pieces are always kept, so runs of separators survive. "a;;a;b" becomes
                // "a;;b". The first occurrence wins and keeps its casing.
                if(!isDuplicate || string.IsNullOrEmpty(iValue)) {
                    if(addSeparator)
                        builder.Append(separator);
                    builder.Append(iValue);
                    distinctValues.Add(iValue);
                    addSeparator = true;
                }
            }
            return builder.ToString();
        }

        #endregion Common String Methods
    }
}
