/*
 * Lists the day-of-month choices for schedules. Day1 through Day31 have integer values equal to
 * the day number they stand for, and one more member, LastDayOfMonth, follows them at 32. Each
 * member carries an EnumDescription whose Name holds its label text and whose Description is
 * empty.
 */
using System.ComponentModel;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    ///     ScheduleDayOfMonthType
    /// </summary>
    public enum ScheduleDayOfMonthType
    {
        /// <summary>
        /// Values start at 1, not 0, so a member's integer equals its day number (Day1 is 1, Day15
        /// is 15). The type's default value, 0, matches no member.
        /// </summary>
        [EnumDescription(Name = "1", Description = "")]
        Day1 = 1,

        [EnumDescription(Name = "2", Description = "")]
        Day2 = 2,

        [EnumDescription(Name = "3", Description = "")]
        Day3 = 3,

        [EnumDescription(Name = "4", Description = "")]
        Day4 = 4,

        [EnumDescription(Name = "5", Description = "")]
        Day5 = 5,

        [EnumDescription(Name = "6", Description = "")]
        Day6 = 6,

        [EnumDescription(Name = "7", Description = "")]
        Day7 = 7,

        [EnumDescription(Name = "8", Description = "")]
        Day8 = 8,

        [EnumDescription(Name = "9", Description = "")]
        Day9 = 9,

        [EnumDescription(Name = "10", Description = "")]
        Day10 = 10,

        [EnumDescription(Name = "11", Description = "")]
        Day11 = 11,

        [EnumDescription(Name = "12", Description = "")]
        Day12 = 12,

        [EnumDescription(Name = "13", Description = "")]
        Day13 = 13,

        [EnumDescription(Name = "14", Description = "")]
        Day14 = 14,

        [EnumDescription(Name = "15", Description = "")]
        Day15 = 15,

        [EnumDescription(Name = "16", Description = "")]
        Day16 = 16,

        [EnumDescription(Name = "17", Description = "")]
        Day17 = 17,

        [EnumDescription(Name = "18", Description = "")]
        Day18 = 18,

        [EnumDescription(Name = "19", Description = "")]
        Day19 = 19,

        [EnumDescription(Name = "20", Description = "")]
        Day20 = 20,

        [EnumDescription(Name = "21", Description = "")]
        Day21 = 21,

        [EnumDescription(Name = "22", Description = "")]
        Day22 = 22,

        [EnumDescription(Name = "23", Description = "")]
        Day23 = 23,

        [EnumDescription(Name = "24", Description = "")]
        Day24 = 24,

        [EnumDescription(Name = "25", Description = "")]
        Day25 = 25,

        [EnumDescription(Name = "26", Description = "")]
        Day26 = 26,

        [EnumDescription(Name = "27", Description = "")]
        Day27 = 27,

        /// <summary>
        /// Day29 to Day31 are plain values like the rest; nothing in this enum relates them to the
        /// length of a particular month.
        /// </summary>
        [EnumDescription(Name = "28", Description = "")]
        Day28 = 28,

        [EnumDescription(Name = "29", Description = "")]
        Day29 = 29,

        [EnumDescription(Name = "30", Description = "")]
        Day30 = 30,

        [EnumDescription(Name = "31", Description = "")]
        Day31 = 31,

        /// <summary>
        /// LastDayOfMonth takes 32, one past Day31, so its integer never equals a real day number.
        /// Its Name is a phrase rather than digits, so it is the only label here that is not its
        /// own value written out.
        /// </summary>
        [EnumDescription(Name = "Last Day of Month", Description = "")]
        LastDayOfMonth = 32
    }
}
