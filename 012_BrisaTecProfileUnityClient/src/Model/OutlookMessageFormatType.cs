/*
 * Lists the Outlook message formats (HTML, rich text or plain text), plus NoChange, which is 0 and
 * so the default value.
 */
using BrisaTec.ProfileUnity.Client.Core.Sys;
using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.Client.Model
{
    public enum OutlookMessageFormatType
    {
        [EnumDescription(Name = "No Change", Description = "")]
        NoChange = 0,
        [EnumDescription(Name = "HTML", Description = "")]
        Html = 1,
        [EnumDescription(Name = "Rich Text", Description = "")]
        RichText = 2,
        [EnumDescription(Name = "Plain Text", Description = "")]
        PlainText = 3,
    }
}
