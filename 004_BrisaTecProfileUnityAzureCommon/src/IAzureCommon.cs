/*
 * Contract for Graph group lookups: a blocking membership check by display name, and an async
 * group list bounded by tries and a timeout.
 */
using Microsoft.Graph;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrisaTec.ProfileUnity.AzureCommon
{
    public interface IAzureCommon
    {
        bool IsMemberOfGroup(IAzureGraphSettingsBuilder azureGraphBuilder, string groupName);
        Task<IEnumerable<Group>> GetGroupsAsync(IAzureGraphSettingsBuilder azureGraphBuilder, int maxTries, int timeoutSeconds);
    }
}
