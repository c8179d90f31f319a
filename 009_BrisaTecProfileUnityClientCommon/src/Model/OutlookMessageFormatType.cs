/*
 * Lists the Outlook message format choices, with NoChange at 0 and three formats at 1 to 3.
 */
namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of message formats for an Office Outlook message
    /// </summary>
    public enum OutlookMessageFormatType
    {
        /// <summary>
        /// Zero is the default, so an unset field holds NoChange rather than a specific format.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "No Change", Description = "")]
        NoChange = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "HTML", Description = "")]
        Html =1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Rich Text", Description = "")]
        RichText = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Plain Text", Description = "")]
        PlainText = 3
    }
}
