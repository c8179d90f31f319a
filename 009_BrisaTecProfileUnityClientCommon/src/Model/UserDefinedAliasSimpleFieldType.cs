/*
 * Lists three name parts, FirstName 0, MiddleName 1 and LastName 2, each with an EnumDescription
 * Name holding its spaced label.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     UserDefinedAliasSimpleFieldType
    /// </summary>
    public enum UserDefinedAliasSimpleFieldType
    {
        [EnumDescription(Name = "First Name", Description = "")]
        FirstName = 0,

        [EnumDescription(Name = "Middle Name", Description = "")]
        MiddleName = 1,

        [EnumDescription(Name = "Last Name", Description = "")]
        LastName = 2
    }
}
