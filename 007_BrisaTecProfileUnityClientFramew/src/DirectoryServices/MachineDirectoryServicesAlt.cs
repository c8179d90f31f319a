using System.DirectoryServices.AccountManagement;

namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    /// <summary>
    /// Attempt to create a Directory services object that doesn't use the ADSI at all.
    /// This version was choking on Domain machines.  It would have likely worked for workgroup machines
    /// but was ultimately unused in this form
    /// based on the work here:  https://stackoverflow.com/questions/311165/how-do-you-create-a-local-user-account-with-c-sharp-in-net
    /// and here: https://stackoverflow.com/questions/850290/using-system-directoryservices-to-determine-if-a-machine-account-is-a-member-of
    /// </summary>
    internal class MachineDirectoryServicesAlt
    {
        /// <summary>
        /// An existing user is left unchanged and returned early, even if the group is not joined.
        /// </summary>
        public void CreateUser(string username, string password, string group = null)
        {
            // Note this (below) may have issues on AD joined machines, where a machine level AD object could actually be found on the "local" context request.
            // A fix for this could be to test if the machine running is actually a member of a domain and produce a domain context if so.
            var machineCtx = new PrincipalContext(ContextType.Machine);
            var user = UserPrincipal.FindByIdentity(machineCtx, username);
            // The group is resolved before the user is created; a group that is not found skips
            // the membership step without error.
            var groupEntry = string.IsNullOrEmpty(group) ? null : GroupPrincipal.FindByIdentity(machineCtx, group);

            if (user != null)
            {
                return;
            }

            user = new UserPrincipal(machineCtx, username, password, true)
            {
                Description = "Test User from .NET"
            };
            user.Save();

            // The membership change is stored only once the group is saved.
            groupEntry?.Members.Add(user);
            groupEntry?.Save();
        }

        public void DeleteUser(string username)
        {
            var machineCtx = new PrincipalContext(ContextType.Machine);
            var user = UserPrincipal.FindByIdentity(machineCtx, username);

            if (user == null)
            {
                throw new System.ArgumentException("could not find username '" + username + "'");
            }

            user.Delete();
        }

        /// <summary>
        /// Returns false only when FindByIdentity finds no match; lookup failures throw.
        /// </summary>
        public bool UserExists(string username)
        {
            var machineCtx = new PrincipalContext(ContextType.Machine);
            return UserPrincipal.FindByIdentity(machineCtx, username) != null;
        }

        public void AddToGroup(string username, string group)
        {
            var machineCtx = new PrincipalContext(ContextType.Machine);
            var user = UserPrincipal.FindByIdentity(machineCtx, username);
            var groupEntry = GroupPrincipal.FindByIdentity(machineCtx, group);

            if (user == null)
            {
                throw new System.ArgumentException("could not find username '" + username + "'");
            }

            if (groupEntry == null)
            {
                throw new System.ArgumentException("could not find group '" + group + "'");
            }

            groupEntry.Members.Add(user);
            groupEntry.Save();
        }

        public bool IsUserInGroup(string username, string group)
        {
            var machineCtx = new PrincipalContext(ContextType.Machine);
            var user = UserPrincipal.FindByIdentity(machineCtx, username);
            var groupEntry = GroupPrincipal.FindByIdentity(machineCtx, group);

            if (user == null)
            {
                throw new System.ArgumentException("could not find username '" + username + "'");
            }

            if (groupEntry == null)
            {
                throw new System.ArgumentException("could not find group '" + group + "'");
            }

            return user.IsMemberOf(groupEntry);
        }
    }
}
