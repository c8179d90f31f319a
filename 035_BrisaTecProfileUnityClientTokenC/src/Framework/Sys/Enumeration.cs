using System;

namespace BrisaTec.ProfileUnity.Client.TokenCache.Framework.Sys {
    /// <summary>
    /// Generic wrapper so callers get a typed enum without casting at each call site.
    /// </summary>
    public static class Enumeration {
        /// <summary>
        /// Converts a string to an enum value of a specified type.
        /// </summary>
        /// <typeparam name="TEnum">The enum type to convert to.</typeparam>
        /// <param name="value">The string to convert.</param>
        /// <returns>The parsed enum value.</returns>
        public static TEnum Parse<TEnum>(string value) where TEnum : struct {
            // Matching is case-sensitive, and numeric strings are also accepted. Unknown names
            // throw ArgumentException.
            return (TEnum)Enum.Parse(typeof(TEnum), value);
        }
    }
}
