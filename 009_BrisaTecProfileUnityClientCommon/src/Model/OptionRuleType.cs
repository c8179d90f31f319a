namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// Enumerated data type for the different kinds of rule behaviors of a process setting
    /// </summary>
    public enum OptionRuleType
    {
        /// <summary>
        /// Zero is No Change, so a default-initialised setting leaves the process setting as it is.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "No Change", Description = "")]
        NoChange = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Disable", Description = "")]
        Disable = 1,
        
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Enable", Description = "")]
        Enable = 2
    }
}
