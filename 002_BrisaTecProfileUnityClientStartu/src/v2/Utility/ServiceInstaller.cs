/*
 * Installs, starts, stops, uninstalls and changes the account of Windows services described by a
 * ServiceData. Each operation is passed to the injected service manager inside
 * Framework.Common.Retry.Action, using the service's Retries and RetryWait. After a retried call,
 * the outcome is read again through IsInstalled or GetStatus instead of trusting the retry. A
 * shortfall is logged at the level LogAsError picks, except in Start and Stop, which always log
 * errors. Timeouts come from ServiceData.Timeout, falling back to the configured
 * ServiceTimeoutInMs.
 */
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security;
using BrisaTec.ProfileUnity.Client.Startup.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace BrisaTec.ProfileUnity.Client.Startup.v2.Utility
{
    internal class ServiceInstaller : IServiceInstaller
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly IFileUnlocker _fileUnlocker;
        private readonly ILogManager _logManager;
        private readonly BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess.IServiceManager _serviceManager;

        public ServiceInstaller(BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess.IServiceManager serviceManager,
                                IFileUnlocker fileUnlocker,
                                IConfigurationManager configurationManager,
                                ILogManager logManager)
        {
            _serviceManager = serviceManager;
            _fileUnlocker = fileUnlocker;
            _configurationManager = configurationManager;
            _logManager = logManager;
        }

        /// <summary>
        /// Works in stages gated by installFlag through AtLeast. Below Install it logs and returns.
        /// Otherwise it needs the exe under path, installs the service only when it is absent, and
        /// for Start or higher starts it, stopping it first for Restart. An already installed
        /// service is not reinstalled, so changed fields such as BootFlag or Username have no
        /// effect on it here.
        /// </summary>
        [Log]
        public virtual void Install(ServiceData serviceData, string path, InstallFlag installFlag)
        {
            var file = Path.Combine(path, serviceData.Exe);
            _logManager.WriteDebug("file : " + file);
            _logManager.WriteDebug("servicename : " + serviceData.Name);

            if (installFlag.AtLeast(InstallFlag.Install))
            {
                // A missing exe ends the call with only a warning, before any service manager
                // call, so neither install nor start happens.
                if (!File.Exists(file))
                {
                    _logManager.WriteWarning("file: '" + file + "' does not exist, done");
                    return;
                }

                if (!_serviceManager.IsInstalled(serviceData.Name))
                {
                    Framework.Common.Retry.Action(_logManager, serviceData.Retries, serviceData.RetryWait, false,
                                              () =>
                                              {
                                                  _serviceManager.Install(serviceData.Name,
                                                                          serviceData.DisplayName,
                                                                          serviceData.Description,
                                                                          serviceData.BootFlag,
                                                                          file,
                                                                          serviceData.Username,
                                                                          serviceData.Password);
                                              });
                    // Presence is read again so that an install still failing after all retries
                    // stops the method before any start attempt.
                    if (!_serviceManager.IsInstalled(serviceData.Name))
                    {
                        LogWarningOrError(serviceData, "service was not installed, giving up".ToUpper());
                        return;
                    }
                }
                else
                    _logManager.WriteDebug("will not install, service already installed");
            }
            else
            {
                _logManager.WriteDebug($"installFlag: '{installFlag}', done");
                return;
            }

            if (installFlag.AtLeast(InstallFlag.Start))
            {
                // For Restart the stop result is not checked; the Running check after the start
                // decides whether a failure is logged.
                if (installFlag.AtLeast(InstallFlag.Restart))
                {
                    Framework.Common.Retry.Action(_logManager, serviceData.Retries, serviceData.RetryWait, false,
                                          () => { _serviceManager.Stop(serviceData.Name, serviceData.Timeout ?? _configurationManager.ServiceTimeoutInMs); });
                }
                Framework.Common.Retry.Action(_logManager, serviceData.Retries, serviceData.RetryWait, false,
                                          () => { _serviceManager.Start(serviceData.Name, serviceData.Timeout ?? _configurationManager.ServiceTimeoutInMs); });
                if (_serviceManager.GetStatus(serviceData.Name) != ServiceControllerStatus.Running)
                    LogWarningOrError(serviceData, "service was not started".ToUpper());
            }
            else
                _logManager.WriteDebug($"will not start, installFlag: '{installFlag}'");
        }

        /// <summary>
        /// Stops the service when stopFirst is set, runs the file unlocker on the exe if the
        /// service is still not Stopped, then uninstalls. A service that is not installed makes
        /// this a no-op. file is null when path or Exe is null, which skips the unlock step and
        /// leaves only a warning.
        /// </summary>
        [Log]
        public virtual void Uninstall(ServiceData serviceData, string path, bool stopFirst = true)
        {
            var file = path == null || serviceData.Exe == null ? null : Path.Combine(path, serviceData.Exe);
            _logManager.WriteDebug("file : " + file);
            _logManager.WriteDebug("servicename : " + serviceData.Name);

            if (!_serviceManager.IsInstalled(serviceData.Name))
            {
                _logManager.WriteDebug("service is not installed, done");
                return;
            }

            if (stopFirst)
            {
                Framework.Common.Retry.Action(_logManager, serviceData.Retries, serviceData.RetryWait, false,
                                          () => { _serviceManager.Stop(serviceData.Name, serviceData.Timeout ?? _configurationManager.ServiceTimeoutInMs); });
            }

            // This is reached when stopFirst is false as well, so a running service then goes down
            // the unlock path.
            if (_serviceManager.GetStatus(serviceData.Name) != ServiceControllerStatus.Stopped)
            {
                if (file == null)
                    _logManager.WriteWarning("service was not stopped");
                else
                {
                    _logManager.WriteWarning("service was not stopped, attempting to kill");
                    try
                    {
                        // An unlock failure is only logged; the method still pauses and goes on to
                        // uninstall.
                        _fileUnlocker.UnlockFiles(new List<string> { file }, _logManager, true, _configurationManager.EnableLockDiagnostics);
                    }
                    catch (Exception e)
                    {
                        _logManager.WriteWarning(e, "an error occured trying to unlock files");
                    }
                    // The one-second pause gives the service time to report Stopped before its
                    // status is read again.
                    Thread.Sleep(1000);

                    if (_serviceManager.GetStatus(serviceData.Name) != ServiceControllerStatus.Stopped)
                        LogWarningOrError(serviceData, "service was not killed".ToUpper());
                }
            }

            // Uninstall runs whatever the stop outcome was, and stopFirst is passed on to the
            // service manager as well.
            Framework.Common.Retry.Action(_logManager, serviceData.Retries, serviceData.RetryWait, false,
                                          () => { _serviceManager.Uninstall(serviceData.Name, serviceData.Timeout ?? _configurationManager.ServiceTimeoutInMs, stopFirst); });

            if (_serviceManager.IsInstalled(serviceData.Name))
                LogWarningOrError(serviceData, "service was not uninstalled".ToUpper());
        }

        [Log]
        public virtual bool IsInstalled(ServiceData serviceData)
        {
            return _serviceManager.IsInstalled(serviceData.Name);
        }

        /// <summary>
        /// Returns false for a service that is not installed, so a false result does not mean the
        /// service is running.
        /// </summary>
        [Log]
        public virtual bool IsStopped(ServiceData serviceData)
        {
            _logManager.WriteDebug("servicename : " + serviceData.Name);

            if (!_serviceManager.IsInstalled(serviceData.Name))
            {
                _logManager.WriteDebug("service is not installed, done");
                return false;
            }

            return _serviceManager.GetStatus(serviceData.Name) == ServiceControllerStatus.Stopped;
        }

        /// <summary>
        /// A failed start is always logged as an error here, whatever LogAsError says. A service
        /// that is not installed is skipped with a debug line.
        /// </summary>
        [Log]
        public virtual void Start(ServiceData serviceData)
        {
            _logManager.WriteDebug("servicename : " + serviceData.Name);

            if (!_serviceManager.IsInstalled(serviceData.Name))
            {
                _logManager.WriteDebug("service is not installed, done");
                return;
            }
            Framework.Common.Retry.Action(_logManager, serviceData.Retries, serviceData.RetryWait, false,
                                  () => { _serviceManager.Start(serviceData.Name, serviceData.Timeout ?? _configurationManager.ServiceTimeoutInMs); });
            if (_serviceManager.GetStatus(serviceData.Name) != ServiceControllerStatus.Running)
                _logManager.WriteError("service did not start".ToUpper());
        }

        /// <summary>
        /// Mirrors Start: it is skipped when the service is not installed, and an error is logged
        /// if the status after the retried stop is not Stopped.
        /// </summary>
        [Log]
        public virtual void Stop(ServiceData serviceData)
        {
            _logManager.WriteDebug("servicename : " + serviceData.Name);

            if (!_serviceManager.IsInstalled(serviceData.Name))
            {
                _logManager.WriteDebug("service is not installed, done");
                return;
            }

            Framework.Common.Retry.Action(_logManager, serviceData.Retries, serviceData.RetryWait, false,
                                          () => { _serviceManager.Stop(serviceData.Name, serviceData.Timeout ?? _configurationManager.ServiceTimeoutInMs); });

            if (_serviceManager.GetStatus(serviceData.Name) != ServiceControllerStatus.Stopped)
                _logManager.WriteError("service did not stop".ToUpper());
        }

        /// <summary>
        /// Stop and Start each check installation on their own, so both do nothing for a service
        /// that is not installed. Start runs even after Stop has logged a failure.
        /// </summary>
        [Log]
        public virtual void Restart(ServiceData serviceData)
        {
            Stop(serviceData);
            Start(serviceData);
        }

        /// <summary>
        /// When the creds differ, the status is captured before Stop so the service can be brought
        /// back. It is started again only if it was Running or StartPending, both when the rights
        /// grant fails and after the update. When the creds match, a stopped service is still given
        /// the logon right and started. A running service with unchanged creds is left alone.
        /// </summary>
        [Log]
        public virtual void UpdateServiceCreds(ServiceData serviceData, string domain, string username, string password)
        {
            if (!IsInstalled(serviceData))
            {
                _logManager.WriteDebug("service is not installed, done");
                return;
            }

            if (HaveCredsChanged(serviceData, domain, username, password))
            {
                _logManager.WriteDebug("creds have changed");
                // save current status so we can restore it
                var status = _serviceManager.GetStatus(serviceData.Name);
                // stop
                Stop(serviceData);
                // give login as service rights
                if (!GiveUserLogOnAsAServiceRights(domain, username))
                {
                    _logManager.WriteWarning("could not give user logon as a service rights, will not update creds");
                    if (status == ServiceControllerStatus.Running || status == ServiceControllerStatus.StartPending)
                        Start(serviceData);
                    return;
                }
                // Failures inside the credential update are caught and logged there, so the
                // restart below still runs.
                UpdateServiceCredsImpersonated(serviceData, domain, username, password);
                // restart if needed
                if (status == ServiceControllerStatus.Running || status == ServiceControllerStatus.StartPending)
                    Start(serviceData);
            }
            else if (IsStopped(serviceData))
            {
                _logManager.WriteWarning("service is stopped");
                // before creds, restart needs to happen after give login service as rights
                var status = _serviceManager.GetStatus(serviceData.Name);
                // give login as service rights
                if (!GiveUserLogOnAsAServiceRights(domain, username))
                {
                    _logManager.WriteWarning("could not give user logon as a service rights, done");
                    return;
                }
                // The status here was read from a stopped service, so it is started now that its
                // account may log on as a service.
                if (status == ServiceControllerStatus.Stopped)
                    Start(serviceData);
                // don't need to restore creds
            }
        }

        /// <summary>
        /// When both domain and username are null, the account is LocalSystem; no grant is made and
        /// the call counts as success. Otherwise the qualified name is granted SeServiceLogonRight
        /// through LsaUtility.SetRight: domain "." with user "svc" gives MACHINE\svc on a computer
        /// named MACHINE. The method returns false only when that path throws.
        /// </summary>
        [Log(Args = true)]
        public virtual bool GiveUserLogOnAsAServiceRights(string domain, string username)
        {
            try
            {
                if (domain == null && username == null)
                {
                    _logManager.WriteDebug($"domain and username are null, will not give login as service rights");
                    return true;
                }

                var qualifiedName = CombineDomainAndUsername(domain, username);
                _logManager.WriteDebug($"Giving user {qualifiedName} right SeServiceLogonRight ");
                var ret = LsaUtility.SetRight(qualifiedName, "SeServiceLogonRight", _logManager);
                _logManager.WriteDebug("SetRight errorCode=" + ret); // don't check ret; causes issues even though setting seems to complete
                return true;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("an error occured attempting to GiveUserLogOnAsAServiceRights");
                _logManager.WriteWarning(e);
            }
            return false;
        }

        [Log]
        public virtual void UpdateServiceCredsImpersonated(ServiceData serviceData, string domain, string username, string password)
        {
            // Wraps UpdateServiceCredsInternal in ImpersonationMgr.RunImpersonated. Going by the
            // warning in UpdateServiceCredsInternal, the credential write fails when the code is
            // not running as LocalSystem.
            new ImpersonationMgr().RunImpersonated("lsass", "SYSTEM", 0, _logManager, () =>
            {
                UpdateServiceCredsInternal(serviceData, domain, username, password);
            });
        }

        /// <summary>
        /// The account name is built the same way as in HaveCredsChanged, so both null writes
        /// "LocalSystem" with the given password. Any exception is reduced to a warning and is not
        /// rethrown.
        /// </summary>
        [Log]
        protected virtual void UpdateServiceCredsInternal(ServiceData serviceData, string domain, string username, string password)
        {
            try
            {
                var newUsername = CombineDomainAndUsername(domain, username);
                _logManager.WriteDebug("newUsername     : " + newUsername);

                _serviceManager.SetUsernameAndPassword(serviceData.Name, newUsername, password);
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("failed, mostly likely because this code was not run as LocalSystem.  Error was '" + e.GetType().Name + "' '" + e.Message + "'");
            }
        }

        /// <summary>
        /// note: caller has to be LocalSystem
        /// </summary>
        [Log]
        public virtual bool HaveCredsChanged(ServiceData serviceData, string domain, string username, string password)
        {
            // Compares the service's current account with the combined new name, ignoring case. A
            // LocalSystem service counts as unchanged when the new name is "LocalSystem" or
            // "MACHINE\" and the stored password matches. "MACHINE\" comes from an empty user, for
            // example domain "." with a null username. Any exception is logged and reported as
            // unchanged, so UpdateServiceCreds then either takes its stopped-service branch or
            // does nothing.
            try
            {
                string currentUsername;
                string currentPassword;
                _serviceManager.GetUsernameAndPassword(serviceData.Name, out currentUsername, out currentPassword);
                var newUsername = CombineDomainAndUsername(domain, username);
                _logManager.WriteDebug("currentUsername : " + currentUsername);
                _logManager.WriteDebug("newUsername     : " + newUsername);

                if (currentUsername != null && currentUsername.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase))
                {
                    if (newUsername != null && (newUsername.Equals(Environment.MachineName + "\\", StringComparison.OrdinalIgnoreCase) || newUsername.Equals("LocalSystem", StringComparison.OrdinalIgnoreCase)))
                    {
                        if (password == currentPassword)
                        {
                            _logManager.WriteDebug("false (LocalSystem)");
                            return false;
                        }
                    }
                }
                // The password plays no part here: a matching account name counts as unchanged
                // even if the password differs.
                if (newUsername?.Equals(currentUsername, StringComparison.OrdinalIgnoreCase) == true)
                {
                    _logManager.WriteDebug("false");
                    return false;
                }
                _logManager.WriteDebug("true");
                return true;
            }
            catch (Exception e)
            {
                _logManager.WriteWarning("failed to determine if creds have changed.  Error was '" + e.GetType().Name + "' '" + e.Message + "'");
            }
            return false;
        }

        /// <summary>
        /// Only both null yields "LocalSystem". A null, empty or "." domain becomes the machine
        /// name: domain "." with user "svc" gives "MACHINE\svc", and domain "CORP" gives
        /// "CORP\svc". A null username with a domain leaves a trailing backslash.
        /// </summary>
        public string CombineDomainAndUsername(string domain, string username)
        {
            if (domain == null && username == null)
                return "LocalSystem";

            // use machine name
            if (string.IsNullOrEmpty(domain) || domain.Equals("."))
                domain = Environment.MachineName;

            return domain + "\\" + username;
        }

        /// <summary>
        /// Chooses the log level for failure messages from ServiceData.LogAsError; only Install and
        /// Uninstall use it.
        /// </summary>
        private void LogWarningOrError(ServiceData serviceData, string message)
        {
            if (serviceData.LogAsError)
                _logManager.WriteError(message);
            else
                _logManager.WriteWarning(message);
        }
    }
}
