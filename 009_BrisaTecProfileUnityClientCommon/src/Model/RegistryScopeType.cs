namespace BrisaTec.ProfileUnity.Client.Common.Model
{
    /// <summary>
    /// The types of registry scopes
    /// </summary>
    public enum RegistryScopeType
    {
        /// <summary>
        /// Zero is Tree, the widest scope, so an unset scope covers the whole key tree.
        /// </summary>
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Tree", Description = "")]
        Tree = 0,
        
        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Key", Description = "")]
        Key = 1,

        [BrisaTec.ProfileUnity.Client.Framework.Sys.EnumDescription(Name = "Value", Description = "")]
        Value = 2,
        // Members the client code names (settled from its uses).
        HkcuClasses = 3,
        HklmClasses = 4,
        KeyAndValue = 5,
        TreeOnlyWithValues = 6,
        TreeWith = 7,
        User = 8
    }
}
