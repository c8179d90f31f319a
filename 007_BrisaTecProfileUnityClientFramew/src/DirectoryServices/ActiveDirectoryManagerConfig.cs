/*
 * Holds the connection settings for directory access: server, credentials, current user and an
 * optional referral-chasing choice, all readable by anyone but settable only inside this class.
 */
using System.DirectoryServices;
using System.Security.Principal;



namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{


    internal class ActiveDirectoryManagerConfig : IActiveDirectoryManagerConfig
    {
        #region Data Members
        public string Server { get; private set; }
        public string ServerUsername { get; private set; }
        public string ServerPassword { get; private set; }
        public string CurrentUser { get; private set; }
        /// <summary>
        /// Nullable, so "not set" (null) can be told apart from every ReferralChasingOption value.
        /// </summary>
        public ReferralChasingOption? ReferralChasing { get; private set; }
        #endregion
    }
}
