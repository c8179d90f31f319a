/*
 * Lists four name-order formats, 0 to 3. Their EnumDescription Names show the order, with a comma
 * after Last in the last-first forms, as in "Last, First Middle" for 3.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     UserDefinedAliasNameFormatType
    /// </summary>
    public enum UserDefinedAliasNameFormatType
    {
        [EnumDescription(Name = "First Last", Description = "")]
        FirstLast = 0,

        [EnumDescription(Name = "First Middle Last", Description = "")]
        FirstMiddleLast = 1,

        [EnumDescription(Name = "Last, First", Description = "")]
        LastFirst = 2,

        [EnumDescription(Name = "Last, First Middle", Description = "")]
        LastFirstMiddle = 3
    }
}
