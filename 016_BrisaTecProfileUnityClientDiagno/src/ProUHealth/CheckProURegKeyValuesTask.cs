/*
 * Runs the registry health checks and returns them as one TaskGroup holding two TaskResults. The
 * first holds fixed key and value checks built by Utilities.PrintRegistryCheckResults. The second
 * is a group policy section covering the current user's RunOnce values and the four Group Policy
 * script keys. ExecuteCheck creates gpKeys; OutputRegKey and processValueNames append to it while
 * walking script subkeys, and the whole list is then appended to the second result.
 * CheckSmartCardLogonNotify adds one item whose outcome depends on PdUseServiceCredentials, and
 * the group is tallied last and returned as the same instance on every call.
 */
using Microsoft.Win32;
using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.ProUHealthSettings;
using BrisaTec.ProfileUnity.Client.Diagnostic.Properties;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ProUHealth
{
    /// <summary>
    /// Registry checks for the client. The group is created once per instance, and every
    /// ExecuteCheck call empties it and adds its TaskResults to it.
    /// </summary>
    public class CheckProURegKeyValuesTask : ITask
    {
        /// <summary>
        /// Used for every existence and value lookup except the recursive script walk, which opens
        /// keys through Microsoft.Win32.Registry directly.
        /// </summary>
        private readonly IRegistryManager _regManager;
        /// <summary>
        /// Because this same object is returned from every call, a caller that kept an earlier
        /// result sees it cleared and refilled by the next ExecuteCheck.
        /// </summary>
        private readonly TaskGroup group = null;
        /// <summary>
        /// Collects the values found under Group Policy script subkeys during one ExecuteCheck; it
        /// is replaced at the start of the group policy section, so OutputRegKey must only be
        /// reached after that point.
        /// </summary>
        List<TaskItem> gpKeys;

        /// <summary>
        /// Name comes from the runtime type, and the group is given the same name.
        /// </summary>
        public CheckProURegKeyValuesTask(IRegistryManager regManager)
        {
            TaskCategory = Category.ProUHealth;
            group = new TaskGroup();
            Name = GetType().Name;
            group.Name = Name;
            _regManager = regManager;
        }

        public string Name { get; set; }
        public Category TaskCategory { get; set; }

        public TaskGroup ExecuteCheck()
        {
            group.Tasks.Clear();
            // The first TaskResult gathers the fixed checks; items are appended in the order of
            // the calls below, which is the order they are reported.
            var taskResult = new TaskResult() { Name = DiagToolResources.ProfileUnityRegKeys, Description = DiagToolResources.ProfileUnityRegKeysDes };
            group.Tasks.Add(taskResult);
            // The overload taking two flags returns a collection of items for the whole key, hence
            // AddRange; the overload with a value name returns a single item, hence Add.
            taskResult.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.profileUnityKey, false, false));
            //  Special case: profile unity value
            taskResult.Results.Add(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.profileUnityKey, DiagToolResources.INIPathName, false));
            //  Special case: profile unity value
            taskResult.Results.Add(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.profileUnityKey, DiagToolResources.EnabledName, false));
            //  Special case: userinit value
            taskResult.Results.Add(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.userInitKey, DiagToolResources.userInitValue, false));

            taskResult.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.proULocalMachine64Key, false, false));

            taskResult.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.proULocalMachineKey, false, false));

            taskResult.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.Parameters20_Key, true, false));

            taskResult.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.Parameters22_Key, true, false));

            taskResult.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.Parameters24_Key, false, false));
            taskResult.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.UserShellFolders_Key, false, false));
            taskResult.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.NetworkProvider_Key, true, false));
            // Unlike the other checks, this one spells out its key path and value name inline
            // instead of reading them from DiagToolResources.
            taskResult.Results.Add(Utilities.PrintRegistryCheckResults(_regManager, "HKEY_LOCAL_MACHINE\\System\\CurrentControlSet\\Control\\Lsa\\FIPSAlgorithmPolicy", "Enabled", false));
            taskResult.Results.Add(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.providerOrderKey, DiagToolResources.providerOrderValue, false));

            // SmartCardLogonNotify check
            taskResult.Results.Add(CheckSmartCardLogonNotify());

            // group policy reg keys
            var taskResultGP = new TaskResult() { Name = "Group Policy Reg Keys", Description = "Group Policy Reg Keys" };
            // Added to the group before it is filled, so the items appended below still appear in
            // the returned group.
            group.Tasks.Add(taskResultGP);

            gpKeys = new List<TaskItem>();
            var taskItem = new TaskItem() { Name = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion | RunOnce" };
            if (!_regManager.HasKey("HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", RegistryView.Default))
            {
                taskItem.Passed = true;
                taskItem.Value = "Key Not Found";
            }

            // RunOnce entries that are all null or empty pass. Any non-empty entry fails, and its
            // text is shown.
            var runOnceKey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce";
            var runOnceNames = _regManager.GetValueNames(runOnceKey, RegistryView.Default);
            if (runOnceNames != null && runOnceNames.Length > 0)
            {
                // Each value under RunOnce is read and the non-empty ones are joined with "; ".
                // For example, values "a.exe" and "" give "a.exe", which fails, while only empty
                // values give "", which passes with an empty Value.
                var val = String.Join("; ", runOnceNames.Select(n => _regManager.GetValue(runOnceKey, n, RegistryView.Default)).Where(s => !String.IsNullOrEmpty(s)));
                if (String.IsNullOrEmpty(val))
                {
                    taskItem.Passed = true;
                    taskItem.Value = val;
                }
                else
                {
                    taskItem.Passed = false;
                    taskItem.Value = val;
                }
            }
            else
            {
                // No value names, whether null or an empty array, count as a pass.
                taskItem.Passed = true;
                taskItem.Value = "Value Not Found";
            }
            taskResultGP.Results.Add(taskItem);

            // get the subkeys
            var baseKey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Logoff";
            // Each of the four script keys is handled the same way: with no subkeys, a passing "No
            // subkeys found" item goes straight into the result; otherwise the key is walked and
            // its values land in gpKeys.
            var subKeys = _regManager.GetSubKeys(baseKey, RegistryView.Default);
            if (subKeys == null || subKeys.Length == 0)
            {
                taskResultGP.Results.Add(new TaskItem() { Name = baseKey, Value = "No subkeys found", Passed = true });
            }
            else
            {
                // The existence test above goes through _regManager, but the walk reopens the same
                // path relative to Registry.CurrentUser, so this relative path must be kept in
                // step with baseKey by hand.
                OutputRegKey(Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Logoff"));
            }

            baseKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Startup";
            subKeys = _regManager.GetSubKeys(baseKey, RegistryView.Default);
            if (subKeys == null || subKeys.Length == 0)
            {
                taskResultGP.Results.Add(new TaskItem() { Name = baseKey, Value = "No subkeys found", Passed = true });
            }
            else
            {
                OutputRegKey(Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Startup"));
            }

            baseKey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Logon";
            subKeys = _regManager.GetSubKeys(baseKey, RegistryView.Default);
            if (subKeys == null || subKeys.Length == 0)
            {
                taskResultGP.Results.Add(new TaskItem() { Name = baseKey, Value = "No subkeys found", Passed = true });
            }
            else
            {
                OutputRegKey(Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Logon"));
            }

            baseKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Shutdown";
            subKeys = _regManager.GetSubKeys(baseKey, RegistryView.Default);
            if (subKeys == null || subKeys.Length == 0)
            {
                taskResultGP.Results.Add(new TaskItem() { Name = baseKey, Value = "No subkeys found", Passed = true });
            }
            else
            {
                OutputRegKey(Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Group Policy\\Scripts\\Shutdown"));
            }
            // Walked values are appended only now, so the result lists the RunOnce item first,
            // then any "No subkeys found" items, then every walked value in Logoff, Startup,
            // Logon, Shutdown order.
            taskResultGP.Results.AddRange(gpKeys);

            // Runs after both TaskResults are complete, so it sees every item.
            Utilities.TallyResults(group);

            return group;
        }

        /// <summary>
        /// SmartCardLogonNotify must be 1 when PdUseServiceCredentials=1
        /// Returns a TaskItem with pass/fail and the current value
        /// </summary>
        private TaskItem CheckSmartCardLogonNotify()
        {
            var item = new TaskItem() { Name = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\Notify | SmartCardLogonNotify" };
            try
            {
                var pdRegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileUnity";
                bool pdKeyExists = _regManager.HasKey(pdRegPath, RegistryView.Default);
                // HasValue is only asked when the key exists, and GetValue only when the value
                // exists, so missing entries yield null rather than a lookup on an absent key.
                bool pdValueExists = pdKeyExists && _regManager.HasValue(pdRegPath, "PdUseServiceCredentials", RegistryView.Default);
                var pdVal = pdValueExists ? _regManager.GetValue(pdRegPath, "PdUseServiceCredentials", RegistryView.Default) : null;

                // The comparison is an exact string match, so "0", an empty string or a missing
                // value (null) all take this branch. For example, a value of 0 yields "Not
                // required (PdUseServiceCredentials=0)".
                if (pdVal != "1")
                {
                    // Not required when PdUseServiceCredentials is not enabled
                    item.Passed = true;
                    item.Value = pdValueExists ? $"Not required (PdUseServiceCredentials={pdVal})" : "Not required (PdUseServiceCredentials not found)";
                    return item;
                }

                var checkKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\Notify";
                bool keyExists = _regManager.HasKey(checkKey, RegistryView.Default);
                bool valueExists = keyExists && _regManager.HasValue(checkKey, "SmartCardLogonNotify", RegistryView.Default);
                var val = valueExists ? _regManager.GetValue(checkKey, "SmartCardLogonNotify", RegistryView.Default) : null;

                // Always include PdUseServiceCredentials=1 in the value
                var prefix = "PdUseServiceCredentials=1 | ";
                // Only an exact "1" passes; a missing key, a missing value or any other text such
                // as "0" fails, with the reason appended after the prefix.
                if (!keyExists)
                {
                    item.Passed = false;
                    item.Value = prefix + "Key not found";
                }
                else if (!valueExists)
                {
                    item.Passed = false;
                    item.Value = prefix + "Value not found";
                }
                else if (val == "1")
                {
                    item.Passed = true;
                    item.Value = prefix + val;
                }
                else
                {
                    item.Passed = false;
                    item.Value = prefix + val + " (Expected: 1)";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookups becomes a failed item carrying the message, so
                // one unreadable key does not abort ExecuteCheck.
                item.Passed = false;
                item.Value = "Error checking SmartCardLogonNotify: " + ex.Message;
            }
            return item;
        }

        /// <summary>
        /// Adds one passing item per value of Key, named "&lt;full key name&gt; | &lt;value
        /// name&gt;" and holding the value's ToString text. Values that read back as null are
        /// skipped, and a key with no values adds nothing.
        /// </summary>
        void processValueNames(Microsoft.Win32.RegistryKey Key)
        {
            String[] subVals = Key.GetValueNames();
            if ((subVals == null) || (subVals.Length == 0))
            {
                return; //  There is no value to process
            }
            else
            {
                foreach (String valName in subVals)
                {

                    object objVal = Key.GetValue(valName);
                    if (objVal != null)
                    {
                        gpKeys.Add(new TaskItem { Name = Key.Name + " | " + valName, Value = objVal.ToString(), Passed = true });
                    }
                }
            }
        }

        /// <summary>
        /// Walks Key depth-first in post-order: each subkey's values are added before the key's own
        /// values, and a key without subkeys just has its values added.
        /// </summary>
        public void OutputRegKey(RegistryKey Key)
        {

            // Any exception thrown in this method, such as from opening or reading a key, is
            // swallowed; the walk of this key stops and whatever gpKeys already holds is kept.
            try
            {
                string[] subKeys = Key.GetSubKeyNames();
                if ((subKeys == null) || (subKeys.Length == 0))
                { // It is a leaf node
                    processValueNames(Key);
                    return;
                }

                foreach (string subKeyStr in subKeys)
                {
                    // Each child key is disposed after its subtree is walked. An exception inside
                    // a child's call is caught in that call, so siblings and this key's own values
                    // are still processed.
                    using (RegistryKey subKey = Key.OpenSubKey(subKeyStr))
                    {
                        OutputRegKey(subKey);
                    }
                }
                processValueNames(Key);

            }
            catch { }

        }
        
    }
}
