using System;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// Thrown by a result step to end its task group: the item is added to the step's result, which is the group's
    /// last.
    /// </summary>
    public class TaskGroupExcpetion : Exception
    {
        public TaskGroupExcpetion(TaskItem taskItem)
            : base(taskItem.Value)
        {
            TaskItem = taskItem;
        }

        public TaskItem TaskItem { get; }

        public TaskResult TaskResult { get; set; }
    }
}
