namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of registry hives used for portability actions
    /// </summary>
    public enum PortabilityRegistryHiveType
    {
        /// <summary>
        /// Display names are the short hive abbreviations. Zero is the current user, so that hive
        /// is the default.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "HKCU", Description = "")]
        CurrentUser = 0,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "HKLM", Description = "")]
        LocalMachine = 1
    }
}
