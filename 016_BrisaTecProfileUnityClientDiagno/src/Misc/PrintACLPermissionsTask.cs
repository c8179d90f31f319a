/*
 * Reports access rights for a few system files and for portability folders named in INI files.
 * Three fixed paths are each checked through the diagnostic manager's GetUserRights, and a missing
 * file is reported as a failed item. INI files are then found, downloaded one at a time into a
 * temp folder and parsed for portability paths. Each path that is not S3 gets an item holding
 * either its rights or a note that it does not exist. All items go into one task result in a group
 * that is cleared at the start of each run and tallied before it is returned.
 */
using System;
using System.IO;
using System.Linq;

using BrisaTec.ProfileUnity.Client.Common.Credential;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Diagnostic;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Interface;
using BrisaTec.Sys.Io.Cloud.Cloud;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Misc
{
  public class PrintACLPermissionsTask : ITask
  {
    private readonly IDiagnosticManager _manager;
    private readonly ILogManager _logManager;
    private readonly IConfigureComputer _configureComputer;
    private readonly ICloudFileSystemReadOnly _fileSystem;
    private readonly IFilesystemSearch _filesystemSearch;
    private readonly IRegistryManager _regManager;
    private readonly IRegistryConfigurationManager _registryConfigurationManager;

    private readonly TaskGroup group;

    public PrintACLPermissionsTask(IDiagnosticManager manager, 
      IRegistryManager regManager, 
      IRegistryConfigurationManager registryConfigurationManager, 
      IConfigureComputer configureComputer, 
      ICloudFileSystemReadOnly fileSystem, 
      IFilesystemSearch filesystemSearch, 
      ILogManager logManager)
    {
      TaskCategory = Category.DesktopHealth;
      group = new TaskGroup();
      Name = GetType().Name;
      group.Name = Name;
      _manager = manager;
      _configureComputer = configureComputer;
      _regManager = regManager;
      _registryConfigurationManager = registryConfigurationManager;
      _fileSystem = fileSystem;
      _filesystemSearch = filesystemSearch;
      _logManager = logManager;
    }

    #region ITask Members

    public string Description { get; set; }

    public string Name { get; set; }

    public Category TaskCategory { get; set; }

    public TaskGroup ExecuteCheck()
    {
      group.Tasks.Clear();
      var task = new TaskResult();
      task.Name = DiagToolResources.PrintACLPermissions;
      task.Description = DiagToolResources.PrintACLPermissionsDes;

      var item = new TaskItem();

      try
      {
        item.Name = DiagToolResources.Regedit;

        // A missing file is thrown into the catch, so it becomes a failed item carrying the
        // not-found message.
        if (File.Exists(DiagToolResources.regeditPath))
          item.Value = _manager.GetUserRights(DiagToolResources.regeditPath);
        else
          throw new Exception(DiagToolResources.RegeditPathName + DiagToolResources.regeditPath + DiagToolResources.NotFound);

        task.Results.Add(item);
      }
      catch (Exception ex)
      {
        item.Passed = false;
        item.Value = ex.Message;
        task.Results.Add(item);
      }

      var item2 = new TaskItem();

      try
      {
        item2.Name = DiagToolResources.Regedit32;

        if (File.Exists(DiagToolResources.regedit32Path))
          item2.Value = _manager.GetUserRights(DiagToolResources.regedit32Path);
        else
          throw new Exception(DiagToolResources.Regedit32PathName + DiagToolResources.regedit32Path + DiagToolResources.NotFound);

        task.Results.Add(item2);
      }
      catch (Exception ex)
      {
        item2.Passed = false;
        item2.Value = ex.Message;
        task.Results.Add(item2);
      }

      var item3 = new TaskItem();

      try
      {
        item3.Name = DiagToolResources.Usbstor;

        if (File.Exists(DiagToolResources.usbStorPath))
          item3.Value = _manager.GetUserRights(DiagToolResources.usbStorPath);
        else
          throw new Exception(DiagToolResources.UsbstorPathName + DiagToolResources.usbStorPath + DiagToolResources.NotFound);

        task.Results.Add(item3);
      }
      catch (Exception ex)
      {
        item3.Passed = false;
        item3.Value = ex.Message;
        task.Results.Add(item3);
        // Only this third check also marks the whole task failed. Failures of the two regedit
        // checks above leave task.Passed unchanged.
        task.Passed = false;
      }


      _logManager.WriteDebug("Getting Port Paths..");
      var iniFiles = DomainHealth.Common.GetIniFiles(_filesystemSearch, _registryConfigurationManager, _logManager);

      // The task is added before the INI scan. Items appended to it later still show in the group,
      // and an early return still reports the three file checks.
      group.Tasks.Add(task);

      // With no INI files the results collected above are tallied and returned as they are.
      if (iniFiles == null)
      {
        Utilities.TallyResults(group);
        return group;
      }

      // Downloaded INI copies are kept under %TEMP%\tempFileNamesAndPaths. The folder is created
      // when needed and is not removed afterwards.
      var tempPath = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), "tempFileNamesAndPaths");

      if (!Directory.Exists(tempPath))
        Directory.CreateDirectory(tempPath);

      try
      {
        foreach (var gpoPath in iniFiles)
        {
          try
          {
            var filename = _fileSystem.Path.GetFileName(gpoPath);
            var target = _fileSystem.Path.Combine(tempPath, filename);

            // The file is downloaded again each time, overwriting any earlier copy of the same name.
            _fileSystem.File.Download(gpoPath, target, true);

            // A null from GetPortabilityPaths makes ToList throw ArgumentNullException. The inner
            // catch does not handle that, so the outer catch ends the whole loop.
            var portPaths = DomainHealth.Common.GetPortabilityPaths(target, _regManager, _configureComputer).ToList();

            if (portPaths != null)
            {
              foreach (var portPath in portPaths)
              {
                // Paths starting with S3:, in any letter case, are skipped; only the remaining
                // paths get a rights check.
                if (!portPath.ToUpper().StartsWith("S3:"))
                {
                  var task2 = new TaskItem();
                  try
                  {
                    task2.Name = portPath.ToLower();

                    // The lowercased path is used for the name, the existence check and the rights
                    // lookup alike. Windows file paths ignore case, so this does not change which
                    // folder is found.
                    if (Directory.Exists(portPath.ToLower()))
                    {
                      task2.Value = _manager.GetUserRights(portPath.ToLower());
                    }
                    else
                    {
                      // A missing folder is reported as a value but is not marked failed.
                      task2.Value = "folder does not exist";
                    }
                    task.Results.Add(task2);
                  }
                  catch (Exception ex)
                  {
                    task2.Passed = false;
                    task2.Value = ex.Message;
                    task.Results.Add(task2);
                    task.Passed = false;
                  }
                }
              }
            }
          }
          catch (UnauthorizedAccessException)
          {
            // An access error skips only the current INI file. Any other exception reaches the
            // outer catch, which logs it and stops processing the remaining files, keeping the
            // items added so far.
            _logManager.WriteDebug("Cannot access: " + gpoPath);
            continue;
          }
        }
      }
      catch (Exception ex)
      {
        _logManager.WriteDebug("Getting Port Paths Broke: " + ex.Message);
      }
      Utilities.TallyResults(group);

      return group;
    }

    #endregion
  }
}
