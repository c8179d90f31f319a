/*
 * Queries and controls one named Windows service through the injected service manager. It also
 * compares the account the service runs under with the identity of the current process. Both
 * account names are resolved to security identifiers before they are compared, so different
 * spellings of the same account match. A name that cannot be resolved yields null rather than an
 * exception, which makes the identity checks answer false or null.
 */
using System;
using System.Security.Principal;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.Common.Services.ClientService
{
    public class ProuNetClientService : IProuNetClientService
    {
        private const string ServiceName = "ProuNetClientService";

        private readonly ILogManager _logManager;
        private readonly IServiceManager _serviceManager;

        public ProuNetClientService(ILogManager logManager, IServiceManager serviceManager)
        {
            _logManager = logManager;
            _serviceManager = serviceManager;
        }

        public bool IsInstalled()
        {
            return _serviceManager.IsInstalled(ServiceName);
        }

        public virtual bool IsRunning()
        {
            // True only for the Running status. Transitional states such as StartPending count as
            // not running.
            var result = _serviceManager.GetStatus(ServiceName) == System.ServiceProcess.ServiceControllerStatus.Running;

            _logManager.WriteDebug($"result : {result}");

            return result;
        }

        public virtual void Start()
        {
            // Passes a fixed 5000 ms timeout, whereas Stop takes its timeout from the caller.
            _serviceManager.Start(ServiceName, 5000);
        }

        public virtual void Stop(int timeoutInMs)
        {
            _serviceManager.Stop(ServiceName, timeoutInMs);
        }

        public bool IsUserSameAsService()
        {
            if (!_serviceManager.IsInstalled(ServiceName))
            {
                _logManager.WriteDebug("ProuNetClientService.IsUserSameAsService service is NOT installed");
                return false;
            }

            var serviceUser = _serviceManager.RunningAs(ServiceName);
            var currentUser = WindowsIdentity.GetCurrent().Name;

            _logManager.WriteDebug("currentUser    = " + currentUser);
            _logManager.WriteDebug("serviceUser    = " + serviceUser);
            
            // Comparing SIDs rather than raw name strings lets different name forms of the same
            // account compare equal.
            SecurityIdentifier currentUserSid = TryGetSecurityIdentifier(currentUser);
            SecurityIdentifier serviceUserSid = TryGetSecurityIdentifier(serviceUser);

            _logManager.WriteDebug("currentUserSid = " + currentUserSid);
            _logManager.WriteDebug("serviceUserSid = " + serviceUserSid);


            // If either side fails to resolve, the result is a mismatch, so an empty or unknown
            // service account never counts as the current user.
            if (currentUserSid == null || serviceUserSid == null || !currentUserSid.ToString().Equals(serviceUserSid.ToString()))
            {
                _logManager.WriteDebug("ProuNetClientService service IS NOT the same as the current user");
                return false;
            }
            
            _logManager.WriteDebug("ProuNetClientService service IS the same as the current user");
            return true;
        }

        public virtual string GetSid()
        {
            if (!_serviceManager.IsInstalled(ServiceName))
            {
                _logManager.WriteDebug("ProuNetClientService.GetSid service is NOT installed");
                return null;
            }

            var serviceUser = _serviceManager.RunningAs(ServiceName);

            _logManager.WriteDebug("serviceUser    = " + serviceUser);

            var serviceUserSid = TryGetSecurityIdentifier(serviceUser);

            _logManager.WriteDebug("serviceUserSid = " + serviceUserSid);

            // Returns the SID in its string form, or null when the service account name cannot be
            // resolved.
            return serviceUserSid?.ToString();
        }

        public string GetUsername()
        {
            if (!_serviceManager.IsInstalled(ServiceName))
            {
                _logManager.WriteDebug("ProuNetClientService.GetUsername service is NOT installed");
                return null;
            }

            // Returns the account name exactly as the service manager reports it, without
            // resolving it to a SID.
            var serviceUser = _serviceManager.RunningAs(ServiceName);

            _logManager.WriteDebug("serviceUser    = " + serviceUser);

            return serviceUser;
        }

        /// <summary>
        /// Translates an account name to its SID through NTAccount. A null or empty name, or any
        /// exception during translation (for example an unknown account), gives null.
        /// </summary>
        private static SecurityIdentifier TryGetSecurityIdentifier(string user)
        {
            try
            {
                return string.IsNullOrEmpty(user) ? null : new NTAccount(user).Translate(typeof (SecurityIdentifier)) as SecurityIdentifier;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
