/*
 * Runs a logon shim: it reads enable, silent and extra-command settings from the registry, may
 * start an elevated export command when the user's profile disk mount folder exists, then launches
 * an init program, a splash program and a client program in one of two orders. Run is the only
 * entry point and calls GetRegistryData, RunBrisatecProfileMgr, then RunSplashAsync, RunClient and
 * RunInit, and finally the AlsoInit command. All outside effects go through the injected services,
 * and each step is protected virtual so a subclass can replace it.
 */
using System;
using System.IO;
using System.Threading;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Ms.Win32.Registry;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Info;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;
using Microsoft.Win32;

namespace BrisaTec.ProfileUnity.Client.Framework.ShimInit {
public class ShimInitManager : IShimInitManager {
  /// <summary>
  /// The collaborators come from the constructor and are stored without null checks, so a missing
  /// one fails only when the step that uses it runs.
  /// </summary>
  private readonly IClientExeCommand _clientExeCommand;
  private readonly ISplashExeCommand _splashExeCommand;
  private readonly ICommandLineManager _commandLineManager;
  private readonly ILogManager _logManager;
  private readonly IRegistryManager _registryManager;
  private readonly ITriggerExeCommand _triggerExeCommand;
  private readonly IComputerInfo _computerInfo;

  public ShimInitManager(IClientExeCommand clientExeCommand,
                         ISplashExeCommand splashExeCommand,
                         ICommandLineManager commandLineManager,
                         ILogManager logManager,
                         IRegistryManager registryManager,
                         ITriggerExeCommand triggerExeCommand,
                         IComputerInfo computerInfo) {
    _clientExeCommand = clientExeCommand;
    _splashExeCommand = splashExeCommand;
    _commandLineManager = commandLineManager;
    _logManager = logManager;
    _registryManager = registryManager;
    _triggerExeCommand = triggerExeCommand;
    _computerInfo = computerInfo;
  }

  /// <summary>
  /// The defaults on machineLevel, elevated and logon apply only to calls typed as ShimInitManager,
  /// since the interface declares none. The result comes from whichever step ran last, as traced in
  /// the branches below.
  /// </summary>
  [Log(Args = true)]
  public virtual int Run(ShimInitType shimInitType,
                         string optionalFileNameAndPathForCustomInit,
                         string optionalArgsForCustomInit,
                         bool runClientExeFirst,
                         int delayBeforeRunningClientExeInMs,
                         bool machineLevel = false,
                         bool elevated = true,
                         bool logon = true) {
    // Settings are read first because enabled, silent, userInit and alsoInit steer every later
    // branch.
    GetRegistryData(out bool enabled, out string alsoInit, out string userInit, out bool silent);
    string fullProfilePath = Environment.ExpandEnvironmentVariables(@"C:\ProfileDiskMounts\%username%\%username%");

    // The export step comes before the enabled check, so it is attempted even when the shim is
    // disabled.
    if (Directory.Exists(fullProfilePath))
      RunBrisatecProfileMgr();
    else
      _logManager.WriteDebug("path '" + fullProfilePath + "' does not exist, will not run export command / brisatec_profile_mgr");

    // When disabled, only the init program runs, launched async, and 0 is returned; splash, client
    // and AlsoInit are all skipped.
    if (!enabled) {
      _logManager.WriteWarning("enabled false, just running init");
      return RunInit(shimInitType, optionalFileNameAndPathForCustomInit, optionalArgsForCustomInit, userInit, true);
    }

    int retVal;

    // Client-first order: the splash starts, the client runs after its delay, then init is
    // launched async. RunInit returns 0 on the async path, so retVal is 0 and the client's 0 or 1
    // is not returned.
    if (runClientExeFirst) {
      RunSplashAsync(shimInitType, silent);
      RunClient(shimInitType, delayBeforeRunningClientExeInMs, machineLevel, elevated, logon);
      retVal = RunInit(shimInitType, optionalFileNameAndPathForCustomInit, optionalArgsForCustomInit, userInit, true);
    } else {
      RunInit(shimInitType, optionalFileNameAndPathForCustomInit, optionalArgsForCustomInit, userInit, false);
      RunSplashAsync(shimInitType, silent);
      retVal = RunClient(shimInitType, delayBeforeRunningClientExeInMs, machineLevel, elevated, logon);
    }

    // AlsoInit runs last and only for UserInit, and its result replaces retVal. An empty HKCU
    // value hides a non-empty HKLM one, because GetRegistryData merges with ??, which only skips
    // null.
    if (!string.IsNullOrEmpty(alsoInit) && shimInitType == ShimInitType.UserInit) {
      _logManager.WriteDebug("running alsoInit");
      retVal = _commandLineManager.RunAndLogOutput(alsoInit, "");
    }

    return retVal;
  }

  /// <summary>
  /// Starts the splash program unless the type is Unknown or silent is set; it hands nothing back
  /// to Run, so the splash never changes the result.
  /// </summary>
  [Log(Args = true)]
  protected virtual void RunSplashAsync(ShimInitType shimInitType, bool silent) {
    if (shimInitType == ShimInitType.Unknown) {
      _logManager.WriteError("shimInitType is Unknown, will not run splash exe");
      return;
    }

    if (silent) {
      _logManager.WriteError("silent == true, will not run splash exe");
      return;
    }

    _splashExeCommand.RunAsync();
  }

  /// <summary>
  /// Returns 0 when the client command reports success, and 1 when it reports failure or the type
  /// is Unknown.
  /// </summary>
  [Log(Args = true)]
  protected virtual int RunClient(ShimInitType shimInitType, int delayBeforeRunningClientExeInMs, bool machineLevel = false, bool elevated = true, bool logon = true) {
    // The delay comes before the Unknown check, so an Unknown call still waits; zero or a negative
    // value skips the sleep.
    if (delayBeforeRunningClientExeInMs > 0) {
      _logManager.WriteDebug("delayBeforeRunningClientExeInMs > 0, sleeping");
      Thread.Sleep(delayBeforeRunningClientExeInMs);
    }

    if (shimInitType == ShimInitType.Unknown) {
      _logManager.WriteError("shimInitType is Unknown, will not run client exe");
      return 1;
    }

    if (!_clientExeCommand.Run(logon, false, machineLevel, elevated: elevated)) {
      return 1;
    }

    return 0;
  }

  /// <summary>
  /// Picks the program in this order: a non-empty custom path for any type, then the registry
  /// UserInit only for UserInit, then a system32 program chosen by type. Custom args are used only
  /// with the custom path; the other two run with empty args.
  /// </summary>
  [Log(Args = true)]
  protected virtual int RunInit(ShimInitType shimInitType, string optionalFileNameAndPathForCustomInit, string optionalArgsForCustomInit, string userInitFromReg, bool async) {
    string init;
    string args = "";

    if (!string.IsNullOrEmpty(optionalFileNameAndPathForCustomInit)) {
      init = optionalFileNameAndPathForCustomInit;
      args = optionalArgsForCustomInit ?? "";
      _logManager.WriteDebug("running custom userinit: " + init);
    }
    else if (!string.IsNullOrEmpty(userInitFromReg) && shimInitType == ShimInitType.UserInit) {
      init = userInitFromReg;
      _logManager.WriteDebug("running userinit from reg: " + init);
    }
    else {
      string initExe;

      // Example: with systemroot C:\Windows and RdpInit, the path built below is
      // C:\Windows\system32\RdpInit.exe.
      if (shimInitType == ShimInitType.RdpInit) {
        initExe = "RdpInit.exe";
      }
      else if (shimInitType == ShimInitType.CtxInit) {
        _logManager.WriteDebug("shimInitType is CtxInit, nothing to run, done");
        return 0;
      }
      else if (shimInitType == ShimInitType.UserInit) {
        initExe = "UserInit.exe";
      }
      else if (shimInitType == ShimInitType.Unknown) {
        _logManager.WriteError("shimInitType is Unknown, trying to run userinit, because thats better than just black screening on logon");
        initExe = "UserInit.exe";
      }
      else {
        throw new Exception(shimInitType.ToString());
      }

      // If the variable is unset, null concatenates as empty, giving \system32\ followed by the
      // program name.
      string systemRoot = Environment.GetEnvironmentVariable("systemroot");

      _logManager.WriteDebug("systemRoot: " + systemRoot);
      _logManager.WriteDebug("initExe: " + initExe);

      init = systemRoot + "\\system32\\" + initExe;
      _logManager.WriteDebug("running system userinit: " + init);
    }

    // The async launch returns 0 at once and never carries the program's result.
    if (async) {
      _logManager.WriteInfo("running init async");
      _commandLineManager.RunAsync(init, args);
      return 0;
    }

    _logManager.WriteInfo("running init can take a WHILE, we probably didnt crash, refresh your text editor in a few");

    // Returns what RunAndLogOutput gives; Run discards this value in init-first order.
    return _commandLineManager.RunAndLogOutput(init, args);
  }

  /// <summary>
  /// Reads Enabled, AlsoInit, UserInit and Silent from HKLM and HKCU. Each value is read from the
  /// native Software key, and from the Wow6432Node key only when the first read returns null.
  /// </summary>
  [Log]
  protected virtual void GetRegistryData(out bool enabled, out string alsoInit, out string userInit, out bool silent) {
    object hklmEnabled = _registryManager.GetValue(
                                                   @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                                                   @"Enabled", RegistryView.Default) ??
                         _registryManager.GetValue(
                                                   @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                                                   @"Enabled", RegistryView.Default);

    object objectHklmAlsoInit = _registryManager.GetValue(
                                                          @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                                                          @"AlsoInit", RegistryView.Default) ??
                                _registryManager.GetValue(
                                                          @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                                                          @"AlsoInit", RegistryView.Default);

    object objectHklmUserInit = _registryManager.GetValue(
                                                          @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                                                          @"UserInit", RegistryView.Default) ??
                                _registryManager.GetValue(
                                                          @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                                                          @"UserInit", RegistryView.Default);

    object objectHklmSilent = _registryManager.GetValue(
                                                        @"HKEY_LOCAL_MACHINE\Software\Renvetor Labs\ProfileUnity",
                                                        @"Silent", RegistryView.Default) ??
                              _registryManager.GetValue(
                                                        @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                                                        @"Silent", RegistryView.Default);

    // Same four values under HKCU; for each value, HKCU wins over HKLM when present.
    object hkcuEnabled = _registryManager.GetValue(
                                                   @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity",
                                                   @"Enabled", RegistryView.Default) ??
                         _registryManager.GetValue(
                                                   @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                                                   @"Enabled", RegistryView.Default);

    object objectHkcuAlsoInit = _registryManager.GetValue(
                                                          @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity",
                                                          @"AlsoInit", RegistryView.Default) ??
                                _registryManager.GetValue(
                                                          @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                                                          @"AlsoInit", RegistryView.Default);

    object objectHkcuUserInit = _registryManager.GetValue(
                                                          @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity",
                                                          @"UserInit", RegistryView.Default) ??
                                _registryManager.GetValue(
                                                          @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                                                          @"UserInit", RegistryView.Default);

    object objectHkcuSilent = _registryManager.GetValue(
                                                        @"HKEY_CURRENT_USER\Software\Renvetor Labs\ProfileUnity",
                                                        @"Silent", RegistryView.Default) ??
                              _registryManager.GetValue(
                                                        @"HKEY_CURRENT_USER\Software\Wow6432Node\Renvetor Labs\ProfileUnity",
                                                        @"Silent", RegistryView.Default);

    _logManager.WriteDebug($"hklmEnabled        : {hklmEnabled}");
    _logManager.WriteDebug($"objectHklmAlsoInit : {objectHklmAlsoInit}");
    _logManager.WriteDebug($"objectHklmUserInit : {objectHklmUserInit}");
    _logManager.WriteDebug($"objectHklmSilent   : {objectHklmSilent}");
    _logManager.WriteDebug($"hkcuEnabled        : {hkcuEnabled}");
    _logManager.WriteDebug($"objectHkcuAlsoInit : {objectHkcuAlsoInit}");
    _logManager.WriteDebug($"objectHkcuUserInit : {objectHkcuUserInit}");
    _logManager.WriteDebug($"objectHkcuSilent   : {objectHkcuSilent}");

    // A flag is true only when the value's text is exactly "1": DWORD 1 gives true, while 0, 2 or
    // the string "true" give false. An absent value stays null so the other hive can decide.
    bool? hklm = hklmEnabled != null ? hklmEnabled.ToString() == "1" : (bool?)null;
    string alsoInitTemp = objectHklmAlsoInit?.ToString();
    string userInitTemp = objectHklmUserInit?.ToString();
    bool? silentTemp = objectHklmSilent != null ? objectHklmSilent.ToString() == "1" : (bool?)null;
    bool? hkcu = hkcuEnabled != null ? hkcuEnabled.ToString() == "1" : (bool?)null;
    string alsoInit2Temp = objectHkcuAlsoInit?.ToString();
    string userInit2Temp = objectHkcuUserInit?.ToString();
    bool? silent2Temp = objectHkcuSilent != null ? objectHkcuSilent.ToString() == "1" : (bool?)null;

    // Examples: HKCU Enabled 0 with HKLM 1 gives false; HKCU absent with HKLM 1 gives true; both
    // absent gives false. The strings have no default and stay null when absent in both hives.
    enabled = hkcu ?? hklm ?? false;
    alsoInit = alsoInit2Temp ?? alsoInitTemp;
    userInit = userInit2Temp ?? userInitTemp;
    silent = silent2Temp ?? silentTemp ?? false;

    _logManager.WriteDebug($"enabled            : {enabled}");
    _logManager.WriteDebug($"alsoInit           : {alsoInit}");
    _logManager.WriteDebug($"userInit           : {userInit}");
    _logManager.WriteDebug($"silent             : {silent}");
  }

  /// <summary>
  /// Looks up ExportCommand under a key named by the SID from _computerInfo. When the value is
  /// non-empty, it is split and passed to the trigger command's elevated async call.
  /// </summary>
  [Log]
  protected virtual void RunBrisatecProfileMgr() {
    string sid = _computerInfo.Sid;

    _logManager.WriteDebug($"sid            : {sid}");

    string exportCommand = _registryManager.GetValue(
                                                     @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvetor Labs\ProfileDisk\" +
                                                     sid, "ExportCommand", RegistryView.Default);

    // for 32-bit
    string exportCommand2 = _registryManager.GetValue(
                                                      @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Renvetor Labs\ProfileDisk\" +
                                                      sid, "ExportCommand", RegistryView.Default);

    // ?? only skips null, so an empty native value wins over the Wow6432Node one, and the check
    // below then ends the step.
    string exportCommand3 = exportCommand ?? exportCommand2;

    _logManager.WriteDebug($"exportCommand1 : {exportCommand}");
    _logManager.WriteDebug($"exportCommand2 : {exportCommand2}");
    _logManager.WriteDebug($"exportCommand  : {exportCommand3}");

    if (string.IsNullOrEmpty(exportCommand3)) {
      _logManager.WriteDebug("ExportCommand is null or empty, will not process");
      return;
    }

    ParseExportCommand(exportCommand3, out string exe, out string args);

    _triggerExeCommand.RunElevatedAsync(exe, args);
  }

  /// <summary>
  /// Splits a command of the form "path" args. exe is the text between the first two double quotes
  /// and args is the trimmed remainder; any text before the first quote is dropped. Example:
  /// "C:\tools\x.exe"  -a 1 gives exe C:\tools\x.exe and args -a 1.
  /// </summary>
  internal static void ParseExportCommand(string exportCommand, out string exe, out string args) {
    exe = null;
    args = null;

    // Null input gives null exe and args; past this point both are at least empty strings.
    if (exportCommand == null) {
      return;
    }

    exe = string.Empty;
    args = string.Empty;

    if (string.IsNullOrEmpty(exportCommand)) {
      return;
    }

    int firstQuoteIndex = exportCommand.IndexOf('\"');

    // With no quote, or with only one, both outputs stay empty, so an unquoted C:\x.exe -a yields
    // empty exe and args.
    if (firstQuoteIndex < 0) {
      return;
    }

    // When the first quote is the last character, nothing is left to search, so -1 is used
    // directly.
    int secondQuoteIndex = exportCommand.Length > firstQuoteIndex + 1 ? exportCommand.IndexOf("\"", firstQuoteIndex + 1) : -1;

    if (secondQuoteIndex < 0) {
      return;
    }

    exe = exportCommand.Substring(firstQuoteIndex + 1, secondQuoteIndex - firstQuoteIndex - 1);
    args = exportCommand.Substring(secondQuoteIndex + 1).Trim();
  }
}
}
