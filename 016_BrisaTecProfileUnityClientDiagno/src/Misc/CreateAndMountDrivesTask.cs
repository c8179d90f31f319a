/*
 * Checks that virtual disks can be handled in two places: the system temp folder and a configured
 * portability folder. For each place, ExecuteCheck calls CreateAndMountVirtualDisk, which runs a
 * fixed sequence through the VHD command object. It creates a disk, mounts it on the configured
 * drive letter and unmounts it, creates a differencing child beside it, mounts and unmounts the
 * child, then deletes both files. Each step records its own item, and a failed step does not stop
 * the steps after it. Settings come from CreateAndMountDrivesTaskSettings.Settings, and the group
 * is cleared and reused on each run.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BrisaTec.ProfileUnity.Client.Diagnostic.ConfigSettings.MiscSettings;
using BrisaTec.ProfileUnity.Client.Framework.Common;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Misc
{
  public class CreateAndMountDrivesTask : ITask
  {
    private readonly IAppPathSettings _appPathSettings;

    private readonly TaskGroup group;
    private readonly IVhdExeCommand _vhdExeCommand;

    public CreateAndMountDrivesTask(IAppPathSettings appPathSettings, IVhdExeCommand vhdExeCommand)
    {
      TaskCategory = Category.Misc;
      group = new TaskGroup();
      Name = GetType().Name;
      group.Name = Name;

      _vhdExeCommand = vhdExeCommand;
      _appPathSettings = appPathSettings;
    }

    public string Name { get; set; }

    public Category TaskCategory { get; set; }

    public TaskGroup ExecuteCheck()
    {
      group.Tasks.Clear();
      var task = new TaskResult();
      task.Name = DiagToolResources.VHDTempPath;
      task.Description = DiagToolResources.VHDTempPathDes;
      var task2 = new TaskResult();
      task2.Name = DiagToolResources.VHDPortabilityPath;
      task2.Description = DiagToolResources.VHDPortabilityPathDes;

      try
      {
        // Path.GetTempPath ends with a separator, so the file name can be appended directly. The
        // portability path below needs an explicit backslash instead.
        var tempPath = Path.GetTempPath() + DiagToolResources.vhdFileName;

        // A missing folder is thrown into the catch below, so it is reported as a failed item in
        // the same way as any error raised while creating or mounting.
        if (Directory.Exists(Path.GetTempPath()))
          task.Results = CreateAndMountVirtualDisk(tempPath, CreateAndMountDrivesTaskSettings.Settings.VHDSize);
        else
          throw new Exception(DiagToolResources.TempPath + tempPath + DiagToolResources.NotFound);
      }
      catch (Exception ex)
      {
        // The results list is assigned only when CreateAndMountVirtualDisk returns. If an
        // exception escapes it, this single failed item is all the task reports for that location.
        var item = new TaskItem {Passed = false, Name = Name, Value = ex.Message};
        task.Results.Add(item);
        task.Passed = false;
      }

      try
      {
        var portabilityPath = CreateAndMountDrivesTaskSettings.Settings.PortabilityPath + "\\" + DiagToolResources.vhdFileName;

        if (Directory.Exists(CreateAndMountDrivesTaskSettings.Settings.PortabilityPath))
          task2.Results = CreateAndMountVirtualDisk(portabilityPath, CreateAndMountDrivesTaskSettings.Settings.VHDSize);
        else
          throw new Exception(DiagToolResources.PortabilityPath + portabilityPath + DiagToolResources.NotFound);
      }
      catch (Exception ex)
      {
        var item = new TaskItem {Passed = false, Name = Name, Value = ex.Message};
        task2.Results.Add(item);
        task2.Passed = false;
      }

      group.Tasks.Add(task);
      group.Tasks.Add(task2);
      Utilities.TallyResults(group);
      return group;
    }

    /// <summary>
    /// Returns one item per step, in order: file name, create, mount, unmount, create child, mount
    /// child, unmount child.
    /// </summary>
    private List<TaskItem> CreateAndMountVirtualDisk(string fileName, int size)
    {
      var results = new List<TaskItem>();
      // The child file goes in the parent's folder: everything up to and including the last
      // backslash is kept. Example: "C:\Temp\a.vhd" keeps "C:\Temp\" and appends the child name.
      // With no backslash, LastIndexOf gives -1, the prefix is empty and the child name stands
      // alone.
      var childFileName = fileName.Substring(0, fileName.LastIndexOf('\\') + 1) + DiagToolResources.vhdChildFileName;

      var message = new TaskItem {Name = DiagToolResources.FileName};

      try
      {
        message.Value = fileName;
      }
      catch (Exception e)
      {
        message.Passed = false;
        message.Value = e.Message;
      }

      results.Add(message);

      var item1 = new TaskItem {Name = DiagToolResources.CreateVHD};

      try
      {
        // A failure here is recorded, but the mount below is still attempted.
        _vhdExeCommand.Create(fileName, size, false, true);
      }
      catch (Exception ex)
      {
        item1.Passed = false;
        item1.Value = ex.Message;
      }

      results.Add(item1);

      var item2 = new TaskItem {Name = DiagToolResources.MountVHD};

      try
      {
        // Parent and child are mounted on the same configured letter, so the parent is unmounted
        // before the child is mounted.
        _vhdExeCommand.Mount(fileName, CreateAndMountDrivesTaskSettings.Settings.MountDrive + ":");
      }
      catch (Exception ex)
      {
        item2.Passed = false;
        item2.Value = ex.Message;
      }

      results.Add(item2);

      var item3 = new TaskItem {Name = DiagToolResources.UnMountVHD};

      try
      {
        _vhdExeCommand.Unmount(fileName, false);
      }
      catch (Exception ex)
      {
        item3.Passed = false;
        item3.Value = ex.Message;
      }

      results.Add(item3);

      var childResults = new TaskItem {Name = DiagToolResources.CreateDifferencing};

      try
      {
        _vhdExeCommand.CreateChild(fileName, childFileName);
      }
      catch (Exception ex)
      {
        childResults.Passed = false;
        childResults.Value = ex.Message;
      }

      results.Add(childResults);

      var item4 = new TaskItem {Name = DiagToolResources.MountDifferencing};

      try
      {
        _vhdExeCommand.Mount(childFileName, CreateAndMountDrivesTaskSettings.Settings.MountDrive + ":");
      }
      catch (Exception ex)
      {
        item4.Passed = false;
        item4.Value = ex.Message;
      }

      results.Add(item4);

      var item5 = new TaskItem {Name = DiagToolResources.UnMountDifferencing};

      try
      {
        _vhdExeCommand.Unmount(childFileName, false);
      }
      catch (Exception ex)
      {
        item5.Passed = false;
        item5.Value = ex.Message;
      }

      results.Add(item5);

      // These deletes sit outside any try. An error here goes up to ExecuteCheck, which then
      // discards all the step items collected above.
      File.Delete(fileName);
      File.Delete(childFileName);

      return results;
    }
  }
}
