using BrisaTec.ProfileUnity.Client.Framework.Sys;

namespace BrisaTec.ProfileUnity.AzureCommon
{
    /// <summary>
    /// Selects endpoint hosts: Global uses the .com hosts, and any other value uses the .us hosts.
    /// </summary>
    public enum AzureEntraCloudType
    {
        /// <summary>
        /// Global Azure Entra
        /// </summary>
        [EnumDescription(Name = "Global", Description = "")]
        Global = 0,
        /// <summary>
        /// Azure Entra US Government
        /// </summary>
        [EnumDescription(Name = "US GOV", Description = "")]
        USGov = 1,
    }
}
