using System;

namespace BrisaTec.ProfileUnity.Client.Diagnostic
{
    /// <summary>
    /// Base of the tasks built from result steps: each step fills one TaskResult, a failing step is reported as a
    /// failed item and the next step still runs; a TaskGroupExcpetion ends the group after its own result.
    /// </summary>
    public abstract class Task
    {
        protected Task(Category category)
        {
            TaskCategory = category;
            Name = GetType().Name;
        }

        public string Name { get; set; }

        public Category TaskCategory { get; set; }

        protected TaskGroup TaskGroupBuilder(string name, params Func<TaskResult>[] steps)
        {
            var group = new TaskGroup { Name = name };
            for (var i = 0; i < steps.Length; i++)
            {
                try
                {
                    var taskResult = steps[i]();
                    taskResult.Sequence = i;
                    group.Tasks.Add(taskResult);
                }
                catch (TaskGroupExcpetion ex)
                {
                    ex.TaskResult.Sequence = i;
                    group.Tasks.Add(ex.TaskResult);
                    break;
                }
            }

            Utilities.TallyResults(group);
            return group;
        }

        /// <summary>
        /// Runs one step into a new TaskResult. With tally, the result fails when any of its items failed.
        /// </summary>
        protected TaskResult TaskResultBuilder(string name, string description, Action<TaskResult> step, bool tally = true)
        {
            var taskResult = new TaskResult { Name = name, Description = description };
            try
            {
                step(taskResult);
            }
            catch (TaskGroupExcpetion ex)
            {
                taskResult.Results.Add(ex.TaskItem);
                taskResult.Passed = false;
                ex.TaskResult = taskResult;
                throw;
            }
            catch (Exception ex)
            {
                taskResult.Results.Add(new TaskItem { Name = name, Passed = false, Value = ex.GetType().Name + " " + ex.Message });
                taskResult.Passed = false;
            }

            if (tally)
                Utilities.TallyResult(taskResult);

            return taskResult;
        }
    }
}
