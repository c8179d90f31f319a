/*
 * Validates the requested service name and action, checks the name against an allowed list and the
 * installed services, then starts, stops or restarts the service through IServiceManager. Missing
 * or invalid input throws, which Program turns into exit code 1. A disallowed or uninstalled
 * service only logs a message and returns normally. Each step is reported to both the log and the
 * console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.ServiceProcess;

namespace BrisaTec.ProfileUnity.Client.ServiceManager
{
    internal class Service : IService
    {
        private readonly ILogManager _logManager;
        private readonly IServiceManager _serviceManager;
        private readonly ISettingsManager _settingManager;

        public Service(IServiceManager serviceManager, ISettingsManager settingManager, ILogManager logManager)
        {
            _serviceManager = serviceManager;
            _settingManager = settingManager;
            _logManager = logManager;
        }

        #region Interface Implementations

        public void Run()
        {
            var serviceShortName = _settingManager.ServiceShortName;
            var action = _settingManager.Action;
            var allowedServiceShortNames = _settingManager.AllowedServiceShortNames;

            if (string.IsNullOrEmpty(serviceShortName))
            {
                throw new Exception("invalid serviceShortName");
            }

            if (string.IsNullOrEmpty(action))
            {
                throw new Exception("invalid action");
            }

            // Comparisons are ordinal and case-sensitive: "start" is rejected, and only "Start",
            // "Stop" or "Restart" pass.
            if (action != Action.Start.ToString()
                && action != Action.Stop.ToString()
                && action != Action.Restart.ToString())
            {
                throw new Exception("invalid action");
            }

            // Membership is also case-sensitive, and because this check comes before IsInstalled,
            // names that are not listed never reach the service manager.
            if (!ParseAllowedServiceShortNames(allowedServiceShortNames).Contains(serviceShortName))
            {
                Message("serviceShortName {0} is not in allowed allowedServiceShortNames", serviceShortName);
                return;
            }

            if (!_serviceManager.IsInstalled(serviceShortName))
            {
                Message("service {0} is not installed.", serviceShortName);
                return;
            }

            if (action == Action.Start.ToString())
            {
                Message("starting service {0}...", serviceShortName);
                _serviceManager.Start(serviceShortName, _settingManager.ServiceTimeoutInMs);
                Message("started service {0}.", serviceShortName);
            }
            else if (action == Action.Stop.ToString())
            {
                Message("stopping service {0}...", serviceShortName);
                _serviceManager.Stop(serviceShortName, _settingManager.ServiceTimeoutInMs);
                Message("stopped service {0}.", serviceShortName);
            }
            else if (action == Action.Restart.ToString())
            {
                Message("restarting service {0}...", serviceShortName);
                // Restart is a stop followed by a start, each given the full timeout, so it can
                // take up to twice ServiceTimeoutInMs.
                _serviceManager.Stop(serviceShortName, _settingManager.ServiceTimeoutInMs);
                _serviceManager.Start(serviceShortName, _settingManager.ServiceTimeoutInMs);
                Message("restarted service {0}.", serviceShortName);
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Splits the comma list without trimming, so "A, B" yields "A" and " B", and " B" will not
        /// match "B"; "A,,B" drops the empty entry. Null or empty input gives an empty list.
        /// Spooler and cpsvc are then appended when absent, so they are always allowed.
        /// </summary>
        private static List<string> ParseAllowedServiceShortNames(string allowedServiceShortNames)
        {
            List<string> serviceShortNames;
            if (string.IsNullOrEmpty(allowedServiceShortNames))
            {
                serviceShortNames = new List<string>();
            }
            else if (!allowedServiceShortNames.Contains(","))
            {
                serviceShortNames = new List<string>(new[] {allowedServiceShortNames});
            }
            else
            {
                serviceShortNames = allowedServiceShortNames.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            if (!serviceShortNames.Contains("Spooler"))
            {
                serviceShortNames.Add("Spooler");
            }

            if (!serviceShortNames.Contains("cpsvc"))
            {
                serviceShortNames.Add("cpsvc");
            }
            return serviceShortNames;
        }

        /// <summary>
        /// Actions are compared through ToString, so these member names are the exact accepted
        /// action strings.
        /// </summary>
        private enum Action
        {
            Start,
            Stop,
            Restart
        }

        /// <summary>
        /// The same format string and arguments go to the info log and to the console.
        /// </summary>
        private void Message(string message, params object[] args)
        {
            _logManager.WriteInfo(message, args);
            Console.WriteLine(message, args);
        }

        #endregion
    }
}
