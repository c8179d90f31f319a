using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// Helpers the tasks and the report share: registry rows, pass/fail tallies, JSON.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// One row per value of the key (name = key\value). A missing key gives one row that passes only with
        /// passIfMissing.
        /// </summary>
        public static List<TaskItem> PrintRegistryCheckResults(IRegistryManager registryManager, string key, bool passIfMissing, bool registry64)
        {
            var view = registry64 ? RegistryView.Registry64 : RegistryView.Default;
            var items = new List<TaskItem>();
            if (!registryManager.HasKey(key, view))
            {
                items.Add(new TaskItem { Name = key, Passed = passIfMissing, Value = DiagToolResources.NotFound });
                return items;
            }

            foreach (var valueName in registryManager.GetValueNames(key, view))
            {
                items.Add(new TaskItem { Name = key + "\\" + valueName, Value = registryManager.GetValue(key, valueName, view) });
            }

            return items;
        }

        /// <summary>
        /// The row of one value; it fails when the value is missing (unless passIfMissing) or differs from
        /// expectedValue.
        /// </summary>
        public static TaskItem PrintRegistryCheckResults(IRegistryManager registryManager, string key, string valueName, bool passIfMissing, string expectedValue = null)
        {
            var name = key + "\\" + valueName;
            if (!registryManager.HasValue(key, valueName))
                return new TaskItem { Name = name, Passed = passIfMissing, Value = DiagToolResources.NotFound };

            var value = registryManager.GetValue(key, valueName);
            return new TaskItem { Name = name, Passed = expectedValue == null || expectedValue == value, Value = value };
        }

        /// <summary>
        /// The rows of the key's values and of every subkey below it.
        /// </summary>
        public static List<TaskItem> PrintRegistryCheckResultsRecusive(IRegistryManager registryManager, string key, bool passIfMissing)
        {
            var items = PrintRegistryCheckResults(registryManager, key, passIfMissing, false);
            if (registryManager.HasKey(key))
            {
                foreach (var subKey in registryManager.GetSubKeys(key))
                    items.AddRange(PrintRegistryCheckResultsRecusive(registryManager, key + "\\" + subKey, passIfMissing));
            }

            return items;
        }

        /// <summary>
        /// A result fails when one of its items failed; the group fails when one of its results failed.
        /// </summary>
        public static void TallyResults(TaskGroup group)
        {
            foreach (var taskResult in group.Tasks)
                TallyResult(taskResult);

            group.Passed = group.Tasks.All(x => x.Passed);
        }

        public static void TallyResult(TaskResult taskResult)
        {
            if (taskResult.Results.Any(x => !x.Passed))
                taskResult.Passed = false;
        }

        public static double ByteToMb(double bytes)
        {
            return bytes / 1024.0 / 1024.0;
        }

        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        /// <summary>
        /// A report table row: 'Name','Passed','Value'.
        /// </summary>
        public static string ToJsonValues(TaskItem item)
        {
            return "'" + item.Name + "','" + item.Passed + "','" + item.Value + "'";
        }

        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
