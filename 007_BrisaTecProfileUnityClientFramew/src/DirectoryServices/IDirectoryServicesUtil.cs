/*
 * User and group operations keyed by one username string; ParseUsername splits a string into user
 * and domain through out parameters, which IDomainDirectoryServices takes as separate arguments.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    public interface IDirectoryServicesUtil
    {
        void AddToGroup(string username, string group);
        void ConfigureServiceUser(string username, string password, string description = null);
        void CreateUser(string username, string password, string group = null, string description = null);
        void DeleteUser(string username);
        bool IsUserInGroup(string username, string group);
        void ParseUsername(string s, out string user, out string domain);
        bool UserExists(string username);
    }
}
