/*
 * Collects registry diagnostics into a single reusable task group. One result lists the values
 * found under a fixed series of keys. A second result records whether a test value can be written
 * to an admin-rights key and read back. ExecuteCheck clears the group first, so each run replaces
 * earlier output rather than adding to it, and the same group instance is returned every time. The
 * registry manager given to the constructor does every read, write and delete.
 */
using System;
using System.Collections.Generic;

using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;

using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Diagnostic.Misc
{
  public class CheckRegeditKeyValuesTask : ITask
  {
    /// <summary>
    /// Created once in the constructor and returned by every ExecuteCheck call, so a caller that
    /// keeps an earlier result sees it refilled on the next run.
    /// </summary>
    private readonly TaskGroup _group;
    private readonly IRegistryManager _regManager;

    public CheckRegeditKeyValuesTask(IRegistryManager regManager)
    {
      _regManager = regManager;
      TaskCategory = Category.Misc;
      Name = GetType().Name;
      _group = new TaskGroup { Name = Name };
    }

    public string Name { get; set; }

    public Category TaskCategory { get; set; }

    public TaskGroup ExecuteCheck()
    {
      // Clearing here stops results from earlier runs from piling up in the shared group.
      _group.Tasks.Clear();
      var task = new TaskResult { Name = DiagToolResources.RegistryAllValues, Description = DiagToolResources.RegistryAllValuesDes };

      task.Results.AddRange(
        Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.profileUnityKey, false, false));

      task.Results.AddRange(
        Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.userInitKey, false, false));

      task.Results.AddRange(
        Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.profileListKey, false, false));

      // Each value under each profile-list subkey is checked on its own. The overload that takes a
      // value name yields one item, hence Add rather than AddRange. Example: subkeys A and B
      // holding 3 and 2 values add 5 items.
      var profListSubkeys = _regManager.GetSubKeys(DiagToolResources.profileListKey, RegistryView.Default);

      foreach (var profListSubkey in profListSubkeys)
      {
        var keyVals = _regManager.GetValueNames(DiagToolResources.profileListKey + "\\" + profListSubkey, RegistryView.Default);

        foreach (var keyVal in keyVals)
          task.Results.Add(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.profileListKey + "\\" + profListSubkey, keyVal, false));
      }

      task.Results.AddRange(
        Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.runOnceKey, true, false));

      task.Results.AddRange(
        Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.logonKey, false, false));

      task.Results.AddRange(
        Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.logoffKey, false, false));

      task.Results.AddRange(
        Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.startupKey, false, false));

      task.Results.AddRange(
        Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.shutdownKey, false, false));

      task.Results.AddRange(Utilities.PrintRegistryCheckResults(_regManager, DiagToolResources.FsLogicKey, true, false));

      // The overload with an expected value compares RunAsPPL against "1".
      task.Results.Add(Utilities.PrintRegistryCheckResults(_regManager,
        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Lsa", "RunAsPPL", false, "1"));

      task.Results.AddRange(Utilities.PrintRegistryCheckResultsRecusive(_regManager,
        @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion\ProfileList", false));

      _group.Tasks.Add(task);

      bool success;
      string message;

      // This is the write-and-read-back test: it succeeds only when the value read back is the
      // string "1" that was just written.
      try
      {
        // The key is created only if it is absent, so that SetValue has a key to write into.
        if (!_regManager.HasKey(DiagToolResources.adminRights_Key, RegistryView.Default))
          _regManager.CreateSubKey(DiagToolResources.adminRights_Key, RegistryView.Default);

        _regManager.SetValue(DiagToolResources.adminRights_Key, DiagToolResources.adminRights_Value, 1,
          RegistryValueKind.DWord, RegistryView.Default);

        message = _regManager.GetValue(DiagToolResources.adminRights_Key,
          DiagToolResources.adminRights_Value, RegistryView.Default);

        success = message == "1";
      }
      catch (Exception e)
      {
        message = string.Format(DiagToolResources.AdminRightsNOTDetected + @"{0}\{1} message was: {2}", DiagToolResources.adminRights_Key,
          DiagToolResources.adminRights_Value, e.InnerException);
        success = message == "0";
      }
      finally
      {
        // The key tree is deleted whether or not this run created it. Any failure to delete is
        // swallowed, so it cannot replace the outcome already recorded.
        try
        {
          _regManager.DeleteSubKeyTree(DiagToolResources.adminRights_Key, RegistryView.Default);
        }
        catch
        {/* IGNORE*/}
      }

      _group.Tasks.Add(new TaskResult
      {
        Name = DiagToolResources.CheckAdminRights,
        Description = DiagToolResources.CheckAdminRightsDes,
        Results = new List<TaskItem> {new TaskItem {Name = DiagToolResources.adminRights_Key, Value = message, Passed = success}}
      });

      // Tallied only after both results are in the group.
      Utilities.TallyResults(_group);

      return _group;
    }
  }
}
