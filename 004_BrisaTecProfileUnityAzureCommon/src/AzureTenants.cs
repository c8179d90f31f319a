/*
 * Holds a mutable list of Graph connection settings, created empty so callers can add to it at
 * once.
 */
using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.AzureCommon
{
    public class AzureTenants : IAzureTenants
    {
        public IList<IAzureGraphSettingsBuilder> AzureTenantList { get; set; } = new List<IAzureGraphSettingsBuilder>();
    }
}
