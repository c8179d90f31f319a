using System.DirectoryServices.AccountManagement;

namespace FlexDisk.Common.Utility
{
    public static class GroupManager
    {
        /// <summary>
        /// The home directory (homeDirectory) of the domain user; null when the user has none.
        /// </summary>
        public static string GetUserHomeDirectory(string userName)
        {
            using (var context = new PrincipalContext(ContextType.Domain))
            using (var user = UserPrincipal.FindByIdentity(context, userName))
            {
                return user?.HomeDirectory;
            }
        }
    }
}
