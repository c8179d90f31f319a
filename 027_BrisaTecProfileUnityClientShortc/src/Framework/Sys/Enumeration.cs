/*
 * Parses a string into enum TEnum by name or numeric value, case-sensitively.
 */
using System;

namespace BrisaTec.ProfileUnity.Client.ShortcutCleanup.Framework.Sys
{
    public static class Enumeration
    {
        public static TEnum Parse<TEnum>(string value) where TEnum : struct
        {
            return (TEnum) Enum.Parse(typeof(TEnum), value);
        }
    }
}
