/*
 * Read-only settings for directory access: the server, its username and password, the current
 * user, and a nullable referral chasing option.
 */
using System.DirectoryServices;

namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    public interface IActiveDirectoryManagerConfig
    {
        string Server { get; }
        string ServerUsername { get; }
        string ServerPassword { get; }
        string CurrentUser { get; }
        ReferralChasingOption? ReferralChasing { get; }
    }
}
