/*
 * Reports the client's license settings as a health check. ExecuteCheck wraps LicenseFileResult in
 * a task group named after this class. LicenseFileResult reads the client settings once and adds
 * either a single failing "n/a" item or three informational items taken from the settings object.
 */
using BrisaTec.ProfileUnity.Client.Common.Files.NodesXml;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.ProUHealth
{
    public class LicenseFileTask : Task, ITask
    {
        private readonly IRegistryManager _registryManager;
        private readonly IClientSettingsManager _clientSettingsManager;

        public LicenseFileTask(IRegistryManager registryManager, IClientSettingsManager clientSettingsManager) : base(Category.ProUHealth)
        {
            _registryManager = registryManager;
            _clientSettingsManager = clientSettingsManager;
        }

        /// <summary>
        /// The new modifier hides the inherited member, so a call made through a Task-typed
        /// variable runs the base version, not this one.
        /// </summary>
        public new TaskGroup ExecuteCheck()
        {
            return TaskGroupBuilder(GetType().Name, () => TaskResultBuilder("License File", "List license file content.", LicenseFileResult, true));
        }

        private void LicenseFileResult(TaskResult taskResult)
        {
            var result = _clientSettingsManager.Get(false, null);

            // A null settings object is the only case reported as a failure; a found object never
            // adds a failing item.
            if (result == null)
            {
                taskResult.Results.Add(new TaskItem
                {
                    Name = "License File",
                    Passed = false,
                    Value = "licensefile=n/a"
                });
                return;
            }
            else
            {
                // These items set no Passed value, so each keeps TaskItem's default.
                taskResult.Results.Add(new TaskItem
                {
                    Name = "License Mode",
                    Value = result.LicenseMode
                });
                taskResult.Results.Add(new TaskItem
                {
                    Name = "License Disk Mode",
                    Value = result.DiskMode
                });
                taskResult.Results.Add(new TaskItem
                {
                    Name = "License ConnString",
                    Value = result.MqConnectionString
                });

            }
        }
    }
}
