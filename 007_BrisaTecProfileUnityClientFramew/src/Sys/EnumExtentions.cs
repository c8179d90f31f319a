/*
 * Adds enum helpers: a lenient parse that reports failure instead of throwing, a bitwise flag
 * test, and a split of a flags value into single members. The public GetFlags passes every
 * declared member, in Enum.GetValues order, to a private helper that decomposes the value
 * greedily.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public static class EnumExtentions
    {
        public static bool TryParse<T>(this T theEnum, object value, out T result)
        {
            result = theEnum;

            try
            {
                var names = Enum.GetNames(typeof(T));

                foreach (var name in names)
                {
                    // string.Equals(object) matches only an exact, case-sensitive string, so a
                    // numeric value never matches a name here.
                    if (name.Equals(value))
                    {
                        result = (T)Enum.Parse(typeof(T), value.ToString());
                        return true;
                    }
                }
                // A numeric value must equal one defined member: with A=1 and B=2, the value 3 is
                // rejected. Any exception, such as an unconvertible value, is caught and returns
                // false, leaving the receiver as the result.
                if (Enum.IsDefined(typeof(T), Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T)))))
                {
                    result = (T)Enum.Parse(typeof(T), value.ToString());
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool HasFlag(this Enum variable, Enum value)
        {
            if (variable == null)
                return false;

            if (value == null)
                throw new ArgumentNullException("value");

            // The flag must be a defined member of the variable's own enum type, otherwise this
            // throws.
            if (!Enum.IsDefined(variable.GetType(), value))
                throw new ArgumentException(
                    String.Format(
                        "Enumeration type mismatch.  The flag is of type '{0}', was expecting '{1}'.",
                        value.GetType(), variable.GetType()));

            var num = Convert.ToUInt64(value);

            // True when every bit of the flag is set: 5 (1|4) contains 4 but not 2, and a zero
            // flag always passes.
            return ((Convert.ToUInt64(variable) & num) == num);
        }

        /// <summary>
        ///   This gets a list of the set flag(s) on an enumeration value. This will either return 0 items, or one or more items found from the value.
        ///   The enumeration values must all be marked with 0, 1, or any exponent value of 2.
        ///   Examples of enumerations settings
        ///   MyEnum.Val0+MyEnum.Val2+MyEnum.Val4 = {0,4,16}
        ///   MyEnum.Val0 = {0}
        ///   MyEnum.Val0+MyEnum.Val1 = {0,1}
        ///   MyEnum.Val2+MyEnum.Val3 = {} (no values found)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IEnumerable<Enum> GetFlags(this Enum value)
        {
            return GetFlags(value, Enum.GetValues(value.GetType()).Cast<Enum>().ToArray());
        }

        private static IEnumerable<Enum> GetFlags(Enum value, Enum[] values)
        {
            var bits = Convert.ToUInt64(value);
            var results = new List<Enum>();
            // Scans from the largest member down and takes each member whose bits are all still
            // set. With None=0, A=1, B=2, C=4 and value 5, C and then A are taken, bits reach 0,
            // and the reversed result is {A, C}.
            for (var i = values.Length - 1; i >= 0; i--)
            {
                var mask = Convert.ToUInt64(values[i]);
                // A zero first member would match every value, so the scan stops before it.
                if (i == 0 && mask == 0L)
                    break;
                if ((bits & mask) != mask)
                    continue;
                results.Add(values[i]);
                bits -= mask;
            }
            if (bits != 0L)
                return Enumerable.Empty<Enum>();
            if (Convert.ToUInt64(value) != 0L)
                return results.Reverse<Enum>();
            if (bits == Convert.ToUInt64(value) && values.Length > 0 && Convert.ToUInt64(values[0]) == 0L)
                return values.Take<Enum>(1);
            return Enumerable.Empty<Enum>();
        }
    }
}
