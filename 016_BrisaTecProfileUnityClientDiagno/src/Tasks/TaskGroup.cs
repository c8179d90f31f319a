using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// The results of one task (a report section).
    /// </summary>
    public class TaskGroup
    {
        public string Name { get; set; }

        public bool Passed { get; set; } = true;

        public List<TaskResult> Tasks { get; set; } = new List<TaskResult>();
    }
}
