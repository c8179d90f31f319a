/*
 * Declares loading a user's directory data, either blocking or in the background, followed by
 * property and group lookups. LoadComplete and UserGroupsComplete let callers check progress after
 * LoadAsync.
 */
namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    #region Interface

    public interface IActiveDirectoryManager
    {
        bool LoadComplete { get; }

        void LoadAsync(bool skipAdUserFields);
        void Load(bool skipAdUserFields);

        void Reset();

        string GetProperty(string field);

        string UserGroups();
        /// <summary>
        /// Returns the groups and also reports through complete whether the result is whole.
        /// </summary>
        string UserGroups(out bool complete);
        bool UserGroupsComplete();
    }

    #endregion
}
