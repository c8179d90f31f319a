/*
 * Registers the command lines of trigger jobs as registry string values under two parallel sets of
 * policy keys for connect, reconnect and disconnect events, and removes them again. Load and
 * Unload each walk the same six event/key pairs. For each pair, the job manager supplies the
 * Trigger jobs of that event, and their paired executables and arguments become a list of distinct
 * command strings. Load appends these as values named Command plus a number that continues past
 * the highest one already present. Unload deletes every value under the key whose data equals one
 * of the strings, so it depends on the jobs yielding the same text they did when Load ran.
 */
using BrisaTec.ProfileUnity.Client.CmdService.Model;
using EventType = BrisaTec.ProfileUnity.Client.Common.CmdService.EventType;
using JobType = BrisaTec.ProfileUnity.Client.Common.CmdService.JobType;
using BrisaTec.ProfileUnity.Client.Common.Services.ClientService;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.CmdService.Service
{
    internal class PcoIpManager : IPcoIpManager
    {
        /// <summary>
        /// The first set of three keys; the second set below has the same three event names under
        /// another root, and both sets receive every command.
        /// </summary>
        internal const string RegistryReconnectKey1 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\VMware, Inc.\VMware VDM\Agent\Configuration\CommandsToRunOnReconnect";
        internal const string RegistryConnectKey1 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\VMware, Inc.\VMware VDM\Agent\Configuration\CommandsToRunOnConnect";
        internal const string RegistryDisconnectKey1 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\VMware, Inc.\VMware VDM\Agent\Configuration\CommandsToRunOnDisconnect";

        internal const string RegistryReconnectKey2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Omnissa\Horizon\Agent\Configuration\CommandsToRunOnReconnect";
        internal const string RegistryConnectKey2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Omnissa\Horizon\Agent\Configuration\CommandsToRunOnConnect";
        internal const string RegistryDisconnectKey2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Omnissa\Horizon\Agent\Configuration\CommandsToRunOnDisconnect";

        private readonly IJobManager _jobManager;
        private readonly ILogManager _logManager;
        private readonly IRegistryManager _registryManager;

        public PcoIpManager(ILogManager logManager, IJobManager jobManager, IRegistryManager registryManager)
        {
            _logManager = logManager;
            _jobManager = jobManager;
            _registryManager = registryManager;
        }

        public void Load()
        {
            _logManager.WriteDebug("PcoIpManager.Load");

            LoadJobs(EventType.PcoIpConnect, RegistryConnectKey1);
            LoadJobs(EventType.PcoIpReconnect, RegistryReconnectKey1);
            LoadJobs(EventType.PcoIpDisconnect, RegistryDisconnectKey1);

            LoadJobs(EventType.PcoIpConnect, RegistryConnectKey2);
            LoadJobs(EventType.PcoIpReconnect, RegistryReconnectKey2);
            LoadJobs(EventType.PcoIpDisconnect, RegistryDisconnectKey2);
        }

        public void Unload()
        {
            _logManager.WriteDebug("PcoIpManager.Unload");

            UnloadJobs(EventType.PcoIpConnect, RegistryConnectKey1);
            UnloadJobs(EventType.PcoIpReconnect, RegistryReconnectKey1);
            UnloadJobs(EventType.PcoIpDisconnect, RegistryDisconnectKey1);

            UnloadJobs(EventType.PcoIpConnect, RegistryConnectKey2);
            UnloadJobs(EventType.PcoIpReconnect, RegistryReconnectKey2);
            UnloadJobs(EventType.PcoIpDisconnect, RegistryDisconnectKey2);
        }

        /// <summary>
        /// Builds the command strings for the event and writes each one as a new value after the
        /// existing CommandN values; existing values are never overwritten.
        /// </summary>
        private void LoadJobs(EventType eventType, string registryKey)
        {
            IEnumerable<CommandLineJob> jobs = _jobManager.GetJobs(eventType, JobType.Trigger);

            if (jobs == null || jobs.Count() == 0)
                return;

            List<string> commands = new List<string>();

            foreach (CommandLineJob job in jobs)
            {
                // The i-th executable pairs with the i-th argument, and a missing argument becomes
                // empty; Trim then drops the trailing space, so "a.exe" with no argument gives
                // "a.exe", not "a.exe ".
                for (int i = 0; i < job.CommandLineExe.Count; i++)
                {
                    string exe = job.CommandLineExe[i];
                    string args = i < job.CommandLineArgs.Count ? job.CommandLineArgs[i] : "";
                    commands.Add((exe + " " + args).Trim());
                }
            }
            // Two jobs with the same executable and arguments produce one value rather than two.
            commands = commands.Distinct().ToList();

            if (commands.Count == 0)
                return;

            // When no names come back, numbering starts from zero, so the first value written is
            // Command1.
            string[] valueNames = _registryManager.GetValueNames(registryKey, RegistryView.Default);
            int commandIndex = 0;

            if (valueNames != null)
            {
                // Only names made of "Command" followed by digits alone count, so a name such as
                // "Command2a" is skipped.
                List<int> commandIndexes = valueNames.Where(x => x.StartsWith("Command") && x.Length > "Command".Length && x.Substring("Command".Length).All(c => c >= '0' && c <= '9')).Select(x => Convert.ToInt32(x.Substring("Command".Length))).ToList();
                // Example: existing values Command1, Command3 and Other give indexes {1, 3}, so
                // the max is 3 and the next value written is Command4.
                commandIndex = commandIndexes.Any() ? commandIndexes.Max() : 0;
            }

            foreach (string command in commands)
                _registryManager.SetValue(registryKey, "Command" + ++commandIndex, command, RegistryValueKind.String, RegistryView.Default);
        }

        /// <summary>
        /// Rebuilds exactly the command list that LoadJobs builds, then deletes by matching value
        /// data rather than value names, so gaps left in the CommandN numbering are not closed.
        /// </summary>
        private void UnloadJobs(EventType eventType, string registryKey)
        {
            IEnumerable<CommandLineJob> jobs = _jobManager.GetJobs(eventType, JobType.Trigger);

            if (jobs == null || jobs.Count() == 0)
                return;

            List<string> commands = new List<string>();

            foreach (CommandLineJob job in jobs)
            {
                for (int i = 0; i < job.CommandLineExe.Count; i++)
                {
                    string exe = job.CommandLineExe[i];
                    string args = i < job.CommandLineArgs.Count ? job.CommandLineArgs[i] : "";
                    commands.Add((exe + " " + args).Trim());
                }
            }
            commands = commands.Distinct().ToList();

            if (commands.Count == 0)
                return;

            Dictionary<string, string> valueNamesAndCommands = new Dictionary<string, string>();
            // Reads every name and value into a dictionary first, so deleting registry values
            // inside the loops below does not change what is being enumerated.
            foreach (string valueName in _registryManager.GetValueNames(registryKey, RegistryView.Default) ?? new string[0])
                valueNamesAndCommands.Add(valueName, _registryManager.GetValue(registryKey, valueName, RegistryView.Default));

            foreach (string command in commands)
            {
                foreach (KeyValuePair<string, string> valueNameAndCommand in valueNamesAndCommands)
                {
                    // Exact, case-sensitive comparison, so a value of any name holding the same
                    // text is deleted, including values this class did not write.
                    if (valueNameAndCommand.Value == command)
                        _registryManager.DeleteValue(registryKey, valueNameAndCommand.Key, RegistryView.Default);
                }
            }
        }
    }
}
