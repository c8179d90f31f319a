/*
 * Manages local machine accounts: it creates and deletes users, tests whether a user exists, and
 * adds users to groups or checks membership. Most methods bind to the WinNT provider path for this
 * computer and find children by name and schema class. Failed lookups are turned into
 * ArgumentException or false. IsUserInGroup is the exception: it uses a machine PrincipalContext
 * from AccountManagement instead of the WinNT entries.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    /// <summary>
    /// based on the work here:  https://stackoverflow.com/questions/311165/how-do-you-create-a-local-user-account-with-c-sharp-in-net
    /// and here: https://stackoverflow.com/questions/850290/using-system-directoryservices-to-determine-if-a-machine-account-is-a-member-of
    /// </summary>
    public class MachineDirectoryServices : IMachineDirectoryServices
    {
        private readonly ILogManager _logManager;

        public MachineDirectoryServices(ILogManager logManager)
        {
            _logManager = logManager;
        }

        /// <summary>
        /// The new user is committed before any group is touched, because the group's Add call
        /// takes the path of an account that already exists.
        /// </summary>
        public void CreateUser(string username, string password, string group=null, string description = null)
        {
            _logManager.WriteDebug("MachineDirectoryServices.CreateUser " + username + " " + group + " " + description);
            var machineDir = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");
            var newUser = machineDir.Children.Add(username, "user");
            // The password and description are set through ADSI methods called by name with
            // Invoke, not through typed properties.
            newUser.Invoke("SetPassword", new object[] { password });

            if (!string.IsNullOrEmpty(description))
            {
                newUser.Invoke("Put", new object[] { "Description", description });
            }

            newUser.CommitChanges();

            // add to the group, if specified
            if (string.IsNullOrEmpty(group))
            {
                return;
            }

            // If the group cannot be found, the COM exception is swallowed and groupEntry stays
            // null. The user is kept without being added to a group, and no error is raised.
            DirectoryEntry groupEntry = null;
            try
            {
                groupEntry = machineDir.Children.Find(group, "group");
            }
            catch (DirectoryServicesCOMException)
            {
            }

            groupEntry?.Invoke("Add", new object[] { newUser.Path });
        }

        public void DeleteUser(string username)
        {
            _logManager.WriteDebug("MachineDirectoryServices.DeleteUser " + username);
            var machineDir = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");

            // Any exception from Find, of any type, is reported as an ArgumentException that names
            // the user.
            DirectoryEntry user;
            try
            {
                user = machineDir.Children.Find(username, "user");
            }
            catch
            {
                throw new ArgumentException("could not find username '" + username + "'");
            }

            // The entry is removed through its parent's children, and the removal is committed on
            // that parent.
            user.Parent.Children.Remove(user);
            user.Parent.CommitChanges();
        }

        public bool UserExists(string username)
        {
            _logManager.WriteDebug("MachineDirectoryServices.UserExists " + username);
            var machineDir = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");
            // Only COMException means "does not exist" here; any other exception thrown by Find
            // reaches the caller.
            try
            {
                machineDir.Children.Find(username, "user");
                return true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return false;
            }
        }

        public void AddToGroup(string username, string group)
        {
            _logManager.WriteDebug("MachineDirectoryServices.AddToGroup " + username + " " + group);
            var machineDir = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");

            // does the user exist?
            DirectoryEntry user;
            // Both the user and the group are resolved before any change is made, so a missing
            // name throws without altering the group. The original exception is kept as the inner
            // exception.
            try
            {
                user = machineDir.Children.Find(username, "user");
            }
            catch (Exception ex)
            {
                throw new ArgumentException("could not find username '" + username + "'", ex);
            }

            DirectoryEntry groupEntry;
            try
            {
                groupEntry = machineDir.Children.Find(group, "group");
            }
            catch (Exception ex)
            {
                throw new ArgumentException("could not find group '" + group + "'", ex);
            }

            groupEntry.Invoke("Add", new object[] { user.Path });
        }

        public bool IsUserInGroup(string username, string group)
        {
            _logManager.WriteDebug("MachineDirectoryServices.IsUserInGroup " + username + " " + group);
            // Both lookups run before either null check. A missing user is reported before a
            // missing group, even when both are absent.
            var machineCtx = new PrincipalContext(ContextType.Machine);
            var user = UserPrincipal.FindByIdentity(machineCtx, username);
            var groupEntry = GroupPrincipal.FindByIdentity(machineCtx, group);

            if (user == null)
            {
                throw new ArgumentException("could not find username '" + username + "'");
            }

            if (groupEntry == null)
            {
                throw new ArgumentException("could not find group '" + group + "'");
            }

            return user.IsMemberOf(groupEntry);
        }
    }
}
