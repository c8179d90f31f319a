/*
 * Lists Office releases in ascending order, numbered 0 to 10, with AutoDetect at 0.
 */
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type of the different versions of Office
    /// </summary>
    public enum OfficeVersionType
    {
        /// <summary>
        /// Zero is the default of any OfficeVersionType field, so an unset value reads as
        /// AutoDetect rather than as a real release.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Auto Detect", Description = "")]
        AutoDetect = 0,

        /// <summary>
        /// The named releases from Office95 (1) to Office2016 (9) rise by one per version in
        /// release order.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office 95", Description = "")]
        Office95 = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office 97", Description = "")]
        Office97 = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office 2000", Description = "")]
        Office2000 = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office XP", Description = "")]
        OfficeXp = 4,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office 2003", Description = "")]
        Office2003 = 5,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office 2007", Description = "")]
        Office2007 = 6,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office 2010", Description = "")]
        Office2010 = 7,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office 2013", Description = "")]
        Office2013 = 8,

        /// <summary>
        /// Office2016 is the last member with an EnumDescription attribute. Office, at 10, follows
        /// it without one.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Office 2016", Description = "")]
        Office2016 = 9,
        // Members the client code names (settled from its uses).
        Office = 10

    }
}
