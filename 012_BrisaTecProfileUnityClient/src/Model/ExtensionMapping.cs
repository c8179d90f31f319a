/*
 * Reads an attribute from the enum member that a value names, found by its ToString.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public static class Extensions
    {
        public static TAttribute GetAttribute<TAttribute>(this System.Enum enumValue) where TAttribute : System.Attribute
        {
            // Null when the attribute is absent; First throws InvalidOperationException for
            // undefined or combined values.
            return enumValue.GetType().GetMember(enumValue.ToString()).First().GetCustomAttribute<TAttribute>();
        }
    }

    static class EnumExtensions

    {
        public static string GetDisplayName(this System.Enum enumValue)
        {
            // Throws NullReferenceException when the member has no DisplayAttribute.
            return enumValue.GetType().GetMember(enumValue.ToString())
                .First()
                .GetCustomAttribute<DisplayAttribute>()
                .GetName();
        }
    }
}
