/*
 * Names each drive letter from A to Z as 26 contiguous values, 0 to 25, each labeled with the
 * letter and a colon. Each value is the letter's offset from A, so (char)('A' + (int)value) gives
 * the letter: D = 3 gives 'A' + 3 = 'D'. The reverse, letter - 'A', gives the member, so the order
 * and numbering must stay as they are for both directions to hold.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum DriveLetterType
    {
        /// <summary>
        /// A is 0, so the default value of this type is drive A rather than an unset state.
        /// </summary>
        [EnumDescription(Name = "A:", Description = "")]
        A = 0,
        [EnumDescription(Name = "B:", Description = "")]
        B = 1,
        [EnumDescription(Name = "C:", Description = "")]
        C = 2,
        [EnumDescription(Name = "D:", Description = "")]
        D = 3,
        [EnumDescription(Name = "E:", Description = "")]
        E = 4,
        [EnumDescription(Name = "F:", Description = "")]
        F = 5,
        [EnumDescription(Name = "G:", Description = "")]
        G = 6,
        [EnumDescription(Name = "H:", Description = "")]
        H = 7,
        [EnumDescription(Name = "I:", Description = "")]
        I = 8,
        [EnumDescription(Name = "J:", Description = "")]
        J = 9,
        [EnumDescription(Name = "K:", Description = "")]
        K = 10,

        [EnumDescription(Name = "L:", Description = "")]
        L = 11,

        [EnumDescription(Name = "M:", Description = "")]
        M = 12,
        [EnumDescription(Name = "N:", Description = "")]
        N = 13,
        [EnumDescription(Name = "O:", Description = "")]
        O = 14,

        [EnumDescription(Name = "P:", Description = "")]
        P = 15,

        [EnumDescription(Name = "Q:", Description = "")]
        Q = 16,
        [EnumDescription(Name = "R:", Description = "")]
        R = 17,
        [EnumDescription(Name = "S:", Description = "")]
        S = 18,

        [EnumDescription(Name = "T:", Description = "")]
        T = 19,

        [EnumDescription(Name = "U:", Description = "")]
        U = 20,
        [EnumDescription(Name = "V:", Description = "")]
        V = 21,
        [EnumDescription(Name = "W:", Description = "")]
        W = 22,

        [EnumDescription(Name = "X:", Description = "")]
        X = 23,


        [EnumDescription(Name = "Y:", Description = "")]
        Y = 24,
        /// <summary>
        /// Z = 25 ends the range; casting any integer outside 0 to 25 gives a value with no name
        /// and no label.
        /// </summary>
        [EnumDescription(Name = "Z:", Description = "")]
        Z = 25
    }
}
