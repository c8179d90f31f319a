/*
 * Performs user and group operations against an Active Directory domain through
 * System.DirectoryServices.AccountManagement. Each method opens a domain PrincipalContext named by
 * its domain argument, looks up the user (and the group, where one is needed) by identity, and
 * then acts on it. Missing users or groups raise ArgumentException. CreateUser is the exception to
 * this: it returns quietly when the user already exists. UserExists is the only method that
 * disposes its context.
 */
using System;
using System.DirectoryServices.AccountManagement;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    public class DomainDirectoryServices : IDomainDirectoryServices
    {
        private readonly ILogManager _logManager;

        public DomainDirectoryServices(ILogManager logManager)
        {
            _logManager = logManager;
        }

        public void CreateUser(string user, string domain, string password, string group = null, string description = null)
        {
            _logManager.WriteDebug("DomainDirectoryServices.CreateUser " + user + " " + domain + " " + group + " " + description);
            // When this is reached through DirectoryServicesUtil, the domain is never null,
            // because a null domain is routed to the machine services.
            PrincipalContext dc = new PrincipalContext(ContextType.Domain, domain);
            UserPrincipal dcUser = UserPrincipal.FindByIdentity(dc, user);
            // If the group is not found, dcGroup stays null. The user is then still created, just
            // without a membership, and no error is raised.
            GroupPrincipal dcGroup = String.IsNullOrEmpty(group) ? null : GroupPrincipal.FindByIdentity(dc, group);
            // For an existing user, nothing is changed: the password, description and group
            // arguments are ignored.
            if (dcUser != null)
                return;
            // The final argument creates the account in the enabled state.
            dcUser = new UserPrincipal(dc, user, password, true);
            if (!String.IsNullOrEmpty(description))
                dcUser.Description = description;
            // The user is saved before the group is updated, so the new account already exists in
            // the directory when it is added as a member.
            dcUser.Save();
            dcGroup?.Members.Add(dcUser);
            dcGroup?.Save();
        }

        public void DeleteUser(string user, string domain)
        {
            _logManager.WriteDebug("DomainDirectoryServices.DeleteUser " + user + " " + domain);
            PrincipalContext dc = new PrincipalContext(ContextType.Domain, domain);
            UserPrincipal dcUser = UserPrincipal.FindByIdentity(dc, user);
            if (dcUser == null)
                throw new ArgumentException("could not find user '" + user + "' in domain '" + domain + "'");
            dcUser.Delete();
        }

        public bool UserExists(string user, string domain)
        {
            _logManager.WriteDebug("DomainDirectoryServices.UserExists " + user + " " + domain);
            // The using block disposes the context once the lookup result has been computed.
            using (PrincipalContext dc = new PrincipalContext(ContextType.Domain, domain))
                return UserPrincipal.FindByIdentity(dc, user) != null;
        }

        public void AddToGroup(string user, string domain, string group)
        {
            _logManager.WriteDebug("DomainDirectoryServices.AddToGroup " + user + " " + domain + " " + group);
            PrincipalContext dc = new PrincipalContext(ContextType.Domain, domain);
            UserPrincipal dcUser = UserPrincipal.FindByIdentity(dc, user);
            GroupPrincipal dcGroup = GroupPrincipal.FindByIdentity(dc, group);
            if (dcUser == null)
                throw new ArgumentException("could not find user '" + user + "' in domain '" + domain + "'");
            if (dcGroup == null)
                throw new ArgumentException("could not find group '" + group + "' in domain '" + domain + "'");
            // The membership change only becomes persistent when the group is saved on the next
            // line.
            dcGroup.Members.Add(dcUser);
            dcGroup.Save();
        }

        public bool IsUserInGroup(string user, string domain, string group)
        {
            _logManager.WriteDebug("DomainDirectoryServices.IsUserInGroup " + user + " " + domain + " " + group);
            PrincipalContext dc = new PrincipalContext(ContextType.Domain, domain);
            UserPrincipal dcUser = UserPrincipal.FindByIdentity(dc, user);
            GroupPrincipal dcGroup = GroupPrincipal.FindByIdentity(dc, group);
            if (dcUser == null)
                throw new ArgumentException("could not find user '" + user + "' in domain '" + domain + "'");
            if (dcGroup == null)
                throw new ArgumentException("could not find group '" + group + "' in domain '" + domain + "'");
            // Both lookups must succeed before this point, so a missing group throws instead of
            // reporting false.
            return dcUser.IsMemberOf(dcGroup);
        }
    }
}
