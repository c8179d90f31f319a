/*
 * Selects the unit of a calendar interval: months (0), weeks (1) or days (2).
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum CalendarIntervalType
    {
        [EnumDescription(Name = "Months", Description = "")]
        Months = 0,

        [EnumDescription(Name = "Weeks", Description = "")]
        Weeks = 1,

        [EnumDescription(Name = "Days", Description = "")]
        Days = 2
    }
}
