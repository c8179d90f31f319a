using System.ComponentModel;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// The task categories (/Category); the description is the report's tree folder title.
    /// </summary>
    public enum Category
    {
        [Description("Desktop Health")]
        DesktopHealth,

        [Description("Domain Health")]
        DomainHealth,

        [Description("ProfileUnity Health")]
        ProUHealth,

        [Description("Miscellaneous")]
        Misc,

        [Description("FlexApp")]
        FlexApp
    }
}
