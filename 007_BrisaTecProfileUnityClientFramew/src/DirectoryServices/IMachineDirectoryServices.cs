/*
 * User and group operations keyed by username alone, with no domain argument; CreateUser's group
 * and description are optional and default to null.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    public interface IMachineDirectoryServices
    {
        void AddToGroup(string username, string group);
        void CreateUser(string username, string password, string group = null, string description = null);
        void DeleteUser(string username);
        bool IsUserInGroup(string username, string group);
        bool UserExists(string username);
    }
}
