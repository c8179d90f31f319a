using System.Collections.Generic;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// One table of a report section: its items and whether they all passed.
    /// </summary>
    public class TaskResult
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int Sequence { get; set; }

        public bool Passed { get; set; } = true;

        public List<TaskItem> Results { get; set; } = new List<TaskItem>();
    }
}
