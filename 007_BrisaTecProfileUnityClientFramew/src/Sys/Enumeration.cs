using System;

namespace BrisaTec.ProfileUnity.Client.Framework.Sys
{
    public static class Enumeration
    {
        /// <summary>
        /// Converts the String representation of the name or numeric value of one or more enumerated constants to an equivalent enumerated object.
        /// </summary>
        /// <typeparam name="TEnum">An enumeration type</typeparam>
        /// <param name="value">A string containing the name or value to convert.</param>
        /// <returns></returns>
        public static TEnum Parse<TEnum>(string value) where TEnum : struct
        {
            return (TEnum) Enum.Parse(typeof (TEnum), value);
        }
    }
}
