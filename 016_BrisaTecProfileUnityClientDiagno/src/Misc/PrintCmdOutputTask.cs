/*
 * Runs each command in a comma-separated settings string and reports its output. Each command
 * becomes its own task result in a group that is cleared at the start of each run. A command whose
 * output is null or empty is recorded as failed. ParseSetCommand turns name=value lines into
 * items.
 */
using System;
using System.IO;

using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.MiscSettings;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Misc
{
  public class PrintCmdOutputTask : ITask
  {
    private readonly ICommandLineManager _cmdManager;
    private readonly IDiagnosticManager _manager;

    private readonly TaskGroup group;
    private readonly ILogManager _logManager;

    public PrintCmdOutputTask(IDiagnosticManager manager, ICommandLineManager cmdManager, ILogManager logManager)
    {
      TaskCategory = Category.DesktopHealth;
      group = new TaskGroup();
      Name = GetType().Name;
      group.Name = Name;
      _manager = manager;
      _cmdManager = cmdManager;
      _logManager = logManager;
    }

    #region ITask Members

    public string Name { get; set; }

    public Category TaskCategory { get; set; }

    public TaskGroup ExecuteCheck()
    {
      group.Tasks.Clear();
      _logManager.WriteDebug("Started");
      var commands = PrintCmdOutputTaskSettings.Settings.Commands;
      _logManager.WriteDebug("Passed config file");

      foreach (var cmd in commands.Split(','))
      {
        // The skip test compares the token before trimming, so only an exact match with
        // DiagToolResources.Set is skipped. A token with a space after the comma keeps that space
        // and does not match.
        if (cmd== DiagToolResources.Set) continue;
        var task = new TaskResult();
        task.Name = cmd;
        task.Description = DiagToolResources.SetDes;
        var item = new TaskItem();

        try
        {
          item.Name = cmd;
          // Only the trimmed text is run; the task and item names keep any surrounding spaces.
          item.Value = _cmdManager.RunAndOutput(cmd.Trim());

          // Empty output is thrown into the catch, so it is recorded as a failed item and a failed
          // task, like a command error.
          if (string.IsNullOrEmpty(item.Value))
            throw new Exception(DiagToolResources.CommandName + cmd + DiagToolResources.ReturnedNoData);

          task.Results.Add(item);
        }
        catch (Exception ex)
        {
          item.Passed = false;
          item.Value = ex.Message;
          task.Results.Add(item);
          task.Passed = false;
        }

        group.Tasks.Add(task);
      }
      Utilities.TallyResults(group);

      return group;
    }
    #endregion
    /// <summary>
    /// Reads the output line by line and adds one item per line. The item's name is the text before
    /// the first '=' and its value is the piece after it, up to any second '='. Example: "A=b=c"
    /// gives name "A" and value "b". An empty string returns a result with no items, and a line
    /// without '=' makes splits[1] throw IndexOutOfRangeException.
    /// </summary>
    private TaskResult ParseSetCommand(string setOutput)
    {
      _logManager.WriteDebug("ParseSetCommand");
      var taskResult = new TaskResult();
      taskResult.Name = DiagToolResources.Set;
      taskResult.Description = DiagToolResources.SetDes;

      if (setOutput.Length > 0)
      {
        using (var r = new StringReader(setOutput))
        {
          string line;
          while ((line = r.ReadLine()) != null)
          {
            var splits = line.Split('=');
            var item = new TaskItem();
            item.Name = splits[0];
            item.Value = splits[1];
            taskResult.Results.Add(item);
          }
        }
      }
      _logManager.WriteDebug("ParseSetCommand End");

      return taskResult;
    }
  }
}
