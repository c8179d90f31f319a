/*
 * Names the drive letters A through Z, each with an EnumDescription Name of the letter plus a
 * colon. Only A is given a number; each later member is one more than the one before, so a
 * member's value is the letter's offset from A.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    public enum DriveLetterType
    {
        /// <summary>
        /// Since A is 0, the default value of a field of this type is A, not an unset state.
        /// </summary>
        [EnumDescription(Name = "A:", Description = "")]
        A = 0,

        [EnumDescription(Name = "B:", Description = "")]
        B,

        /// <summary>
        /// Worked example: C is 2, and 'A' + 2 gives the character 'C'.
        /// </summary>
        [EnumDescription(Name = "C:", Description = "")]
        C,

        [EnumDescription(Name = "D:", Description = "")]
        D,

        [EnumDescription(Name = "E:", Description = "")]
        E,

        [EnumDescription(Name = "F:", Description = "")]
        F,

        [EnumDescription(Name = "G:", Description = "")]
        G,

        [EnumDescription(Name = "H:", Description = "")]
        H,

        [EnumDescription(Name = "I:", Description = "")]
        I,

        [EnumDescription(Name = "J:", Description = "")]
        J,

        [EnumDescription(Name = "K:", Description = "")]
        K,

        [EnumDescription(Name = "L:", Description = "")]
        L,

        [EnumDescription(Name = "M:", Description = "")]
        M,

        [EnumDescription(Name = "N:", Description = "")]
        N,

        [EnumDescription(Name = "O:", Description = "")]
        O,

        [EnumDescription(Name = "P:", Description = "")]
        P,

        [EnumDescription(Name = "Q:", Description = "")]
        Q,

        [EnumDescription(Name = "R:", Description = "")]
        R,

        [EnumDescription(Name = "S:", Description = "")]
        S,

        [EnumDescription(Name = "T:", Description = "")]
        T,

        [EnumDescription(Name = "U:", Description = "")]
        U,

        [EnumDescription(Name = "V:", Description = "")]
        V,

        [EnumDescription(Name = "W:", Description = "")]
        W,

        [EnumDescription(Name = "X:", Description = "")]
        X,

        [EnumDescription(Name = "Y:", Description = "")]
        Y,

        /// <summary>
        /// Z is the last member at 25, so valid values run 0 to 25; inserting a member in the
        /// middle would shift every letter after it.
        /// </summary>
        [EnumDescription(Name = "Z:", Description = "")]
        Z
    }
}
