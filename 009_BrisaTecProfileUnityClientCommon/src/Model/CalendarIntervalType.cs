/*
 * Calendar interval units with display names; implicit values are Months 0, Weeks 1 and Days 2.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum CalendarIntervalType
    {
        [EnumDescription(Name = "Months")]
        Months,

        [EnumDescription(Name = "Weeks")]
        Weeks,

        [EnumDescription(Name = "Days")]
        Days
    }
}
