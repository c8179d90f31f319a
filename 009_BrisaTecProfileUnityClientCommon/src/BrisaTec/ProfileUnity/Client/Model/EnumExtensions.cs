/*
 * Returns the DisplayAttribute name of an enum value by reflecting on the member named by its
 * ToString text. A value without the attribute ends in a NullReferenceException, and an undefined
 * or combined flags value makes First throw.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public static class EnumExtensions
    {
        public static string GetDisplayName(this Enum enumValue)
        {
            return enumValue.GetType()
                            .GetMember(enumValue.ToString())
                            .First()
                            .GetCustomAttribute<DisplayAttribute>()
                            .GetName();
        }
    }
}
