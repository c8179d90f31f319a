/*
 * Splits an enum value into the declared members whose bits make it up, either from all members
 * or, via GetAllFlags, from single-bit members only. A value with bits that no chosen member
 * covers gives an empty result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

internal static class EnumExtensions
{
    public static IEnumerable<Enum> GetFlags(this Enum value)
    {
        return GetFlags(value, value.GetType().GetEnumValues().Cast<Enum>().ToArray());
    }

    public static IEnumerable<Enum> GetAllFlags(this Enum value)
    {
        return GetFlags(value, GetFlagValues(value.GetType()).ToArray());
    }

    /// <summary>
    /// Works down from the last member, since GetEnumValues lists members in ascending unsigned
    /// order. For None=0, A=1, B=2, AB=3 and value 3, GetFlags yields AB while GetAllFlags yields
    /// A, B. Zero yields the zero member when it comes first.
    /// </summary>
    private static IEnumerable<Enum> GetFlags(Enum value, Enum[] values)
    {
        ulong bits = Convert.ToUInt64(value);
        var results = new List<Enum>();
        for (int i = values.Length - 1; i >= 0; i--)
        {
            ulong mask = Convert.ToUInt64(values[i]);
            if (i == 0 && mask == 0L)
                break;
            if ((bits & mask) == mask)
            {
                results.Add(values[i]);
                bits -= mask;
            }
        }

        if (bits != 0L)
            return Enumerable.Empty<Enum>();

        if (Convert.ToUInt64(value) != 0L)
            return results.Reverse<Enum>();
        if ((bits == Convert.ToUInt64(value)) && (values.Length > 0) && (Convert.ToUInt64(values[0]) == 0L))
            return values.Take(1);
        return Enumerable.Empty<Enum>();
    }

    /// <summary>
    /// Yields only powers of two: for members 1, 2, 3 and 4, the rising flag matches 1, 2 and 4 but
    /// skips 3.
    /// </summary>
    private static IEnumerable<Enum> GetFlagValues(Type enumType)
    {
        ulong flag = 0x1;
        foreach (var value in enumType.GetEnumValues().Cast<Enum>())
        {
            ulong bits = Convert.ToUInt64(value);
            if (bits == 0L)
                continue;

            while (flag < bits) flag <<= 1;
            if (flag == bits)
                yield return value;
        }
    }
}
