using System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Framework.DirectoryServices
{
    public class DirectoryServicesUtil : IDirectoryServicesUtil
    {
        private readonly ILogManager _logManager;
        private readonly IMachineDirectoryServices _machineDirectoryServices;
        private readonly IDomainDirectoryServices _domainDirectoryServices;
        private readonly ILocalSecurityAuthority _localSecurityAuthority;

        public DirectoryServicesUtil(ILogManager logManager, IMachineDirectoryServices machineDirectoryServices, IDomainDirectoryServices domainDirectoryServices, ILocalSecurityAuthority localSecurityAuthority)
        {
            _logManager = logManager;
            _machineDirectoryServices = machineDirectoryServices;
            _domainDirectoryServices = domainDirectoryServices;
            _localSecurityAuthority = localSecurityAuthority;
        }

        public void CreateUser(string username, string password, string group = null, string description = null)
        {
            _logManager.WriteDebug("DirectoryServices.CreateUser " + username + " " + group + " " + description);
            string user;
            string domain;
            // "CORP\alice" yields user "alice" and domain "CORP", while a bare "alice" yields a
            // null domain, which is routed to the machine services.
            ParseUsername(username, out user, out domain);
            // The user part is null when the input is null or empty, or when nothing follows the
            // separator, as in "CORP\".
            if (user == null)
                throw new ArgumentException("user is null");
            // A null domain, or one equal to this computer's name, is handled locally; any other
            // domain goes to the domain services.
            if (IsMachineDomainName(domain))
                _machineDirectoryServices.CreateUser(user, password, group, description);
            else
                _domainDirectoryServices.CreateUser(user, domain, password, group, description);
        }

        public void DeleteUser(string username)
        {
            _logManager.WriteDebug("DirectoryServices.DeleteUser " + username);
            string user;
            string domain;
            ParseUsername(username, out user, out domain);
            if (user == null)
                throw new ArgumentException("user is null");
            if (IsMachineDomainName(domain))
                _machineDirectoryServices.DeleteUser(user);
            else
                _domainDirectoryServices.DeleteUser(user, domain);
        }

        public bool UserExists(string username)
        {
            _logManager.WriteDebug("DirectoryServices.UserExists " + username);
            string user;
            string domain;
            ParseUsername(username, out user, out domain);
            if (user == null)
                throw new ArgumentException("user is null");
            return IsMachineDomainName(domain)
                       ? _machineDirectoryServices.UserExists(user)
                       : _domainDirectoryServices.UserExists(user, domain);
        }

        public void AddToGroup(string username, string group)
        {
            _logManager.WriteDebug("DirectoryServices.AddToGroup " + username + " " + group);
            string user;
            string domain;
            ParseUsername(username, out user, out domain);
            if (user == null)
                throw new ArgumentException("user is null");
            if (IsMachineDomainName(domain))
                _machineDirectoryServices.AddToGroup(user, group);
            else
                _domainDirectoryServices.AddToGroup(user, domain, group);
        }

        public bool IsUserInGroup(string username, string group)
        {
            _logManager.WriteDebug("DirectoryServices.IsUserInGroup " + username + " " + group);
            string user;
            string domain;
            ParseUsername(username, out user, out domain);
            if (user == null)
                throw new ArgumentException("user is null");
            return IsMachineDomainName(domain)
                       ? _machineDirectoryServices.IsUserInGroup(user, group)
                       : _domainDirectoryServices.IsUserInGroup(user, domain, group);
        }

        public void ParseUsername(string s, out string user, out string domain)
        {
            // These defaults cover a name with no separator: the whole string is the user and the
            // domain stays null.
            user = s;
            domain = null;
            if (string.IsNullOrEmpty(s))
                return;
            // The backslash is checked before '@', so "A\b@c" gives domain "A" and user "b@c".
            int i = s.IndexOf('\\');
            if (i >= 0)
            {
                domain = s.Substring(0, i);
                user = s.Substring(i + 1);
                if (string.IsNullOrEmpty(domain))
                    domain = null;
                if (string.IsNullOrEmpty(user))
                    user = null;
                // Returning here skips the debug log below, so only '@' forms and names without a
                // separator are logged.
                return;
            }
            i = s.IndexOf('@');
            if (i >= 0)
            {
                user = s.Substring(0, i);
                domain = s.Substring(i + 1);
                if (string.IsNullOrEmpty(domain))
                    domain = null;
                if (string.IsNullOrEmpty(user))
                    user = null;
            }
            _logManager.WriteDebug("DirectoryServices.ParseUsername " + s + " " + user + " " + domain);
        }

        public void ConfigureServiceUser(string username, string password, string description = null)
        {
            _logManager.WriteDebug("DirectoryServices.ConfigureServiceUser " + username + " " + description);
            // An empty or null username makes this a no-op instead of reaching the
            // ArgumentException in the calls below.
            if (string.IsNullOrEmpty(username))
                return;
            // An account is created only when it is absent and a password is supplied. An existing
            // account's password and description are left untouched.
            if (!UserExists(username) && password != null)
                CreateUser(username, password, null, description);
            // Membership is checked first, so repeated calls do not add the account again. The
            // unqualified group name is resolved on the same machine or domain side as the user.
            if (!IsUserInGroup(username, "Administrators"))
                AddToGroup(username, "Administrators");
            // Unlike the calls above, the right is checked and granted using the full, unsplit
            // username string.
            if (!_localSecurityAuthority.HasRight(username, "SeServiceLogonRight"))
                _localSecurityAuthority.SetRight(username, "SeServiceLogonRight");
        }

        /// <summary>
        /// The comparison ignores case and uses the expanded COMPUTERNAME variable. Aliases such as
        /// "." or "localhost" do not match and are therefore sent to the domain services.
        /// </summary>
        public static bool IsMachineDomainName(string domain)
        {
            return domain == null || domain.Equals(Environment.ExpandEnvironmentVariables("%computername%"), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
