namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of run time frequency for profile cleanup tasks. 
    /// </summary>
    public enum RunTimeFrequencyType
    {
        /// <summary>
        /// Zero runs the task at every logon. The Computer entries track once-per-day and one-time
        /// runs per machine, and the User entries track them per user.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Every Logon", Description = "")]
        EveryLogon = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Once Per Day (Computer)", Description = "")]
        ComputerOncePerDay = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Once Per Day (User)", Description = "")]
        UserOncePerDay = 2,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "One Time (Computer)", Description = "")]
        ComputerOneTime = 3,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "One Time (User)", Description = "")]
        UserOneTime = 4,
        // Members the client code names (settled from its uses).
        None = 5
    }
}
