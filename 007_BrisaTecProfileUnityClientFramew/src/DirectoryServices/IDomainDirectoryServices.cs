/*
 * The same user and group operations as the machine-level contract, but each takes user and domain
 * separately; CreateUser's group and description default to null.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    public interface IDomainDirectoryServices
    {
        void AddToGroup(string user, string domain, string group);
        void CreateUser(string user, string domain, string password, string group = null, string description = null);
        void DeleteUser(string user, string domain);
        bool IsUserInGroup(string user, string domain, string group);
        bool UserExists(string user, string domain);
    }
}
