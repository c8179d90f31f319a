/*
 * Attaches MSIX packages that ship as VHD, VHDX or CIM disk images at logon, and detaches them at
 * logoff. ProcessLogon mounts the image into a per-package Mount folder in the MSIX cache and
 * finds its shallowest AppxManifest.xml. It then links a per-package Packages folder to that
 * manifest's directory with a directory junction, stages the package from the junction and
 * registers the manifest under Program Files WindowsApps. ProcessLogoff reverses this: it removes
 * the package, deletes the junction and unmounts. Paths come from the package name, and for CIM
 * images a volume GUID is hashed from the image path, so logon and logoff must receive matching
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BrisaTec.ProfileUnity.Client.Framework.Common;
using BrisaTec.ProfileUnity.Client.Framework.Logging;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Io;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Shell;

namespace BrisaTec.ProfileUnity.Client.Module.MsixModule
{
  internal class MsixAppAttach : IMsixAppAttach
  {
    private readonly ICommandLineManager _commandLineManager;
    private readonly ILogManager _logManager;
    private readonly ISettingsManager _settingsManager;
    private readonly IMsixUtil _msixUtil;
    private readonly IHashManager _hashManager;
    private readonly IVhdExeCommand _vhdExeCommand;
    private readonly ICimExeCommand _cimExeCommand;
    private readonly IJunctionPoint _junctionPoint;
    private readonly IFilesystemSearch _safeFilesystemSearch;

    public MsixAppAttach(ILogManager logManager, ISettingsManager settingsManager, IMsixUtil msixUtil, IHashManager hashManager, IVhdExeCommand vhdExeCommand, ICimExeCommand cimExeCommand, IJunctionPoint junctionPoint, ICommandLineManager commandLineManager, IFilesystemSearch safeFilesystemSearch)
    {
      _logManager = logManager;
      _settingsManager = settingsManager;
      _msixUtil = msixUtil;
      _hashManager = hashManager;
      _vhdExeCommand = vhdExeCommand;
      _cimExeCommand = cimExeCommand;
      _junctionPoint = junctionPoint;
      _commandLineManager = commandLineManager;
      _safeFilesystemSearch = safeFilesystemSearch;
    }

    /// <summary>
    /// The extension test ignores case: "App.VHDX" and "x.cim" count as app-attach images, while
    /// "App.msix" does not.
    /// </summary>
    public virtual bool IsAppAttach(string path)
    {
      return path.EndsWith(".vhd", StringComparison.InvariantCultureIgnoreCase) || path.EndsWith(".vhdx", StringComparison.InvariantCultureIgnoreCase) || path.EndsWith(".cim", StringComparison.InvariantCultureIgnoreCase);
    }

    private static bool IsCim(string path)
    {
      return path.EndsWith(".cim", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Environment variables expand after combining, so package "Foo" on drive C: maps to
    /// C:\ProgramData\...\Cache\MSIX\Mount\Foo.
    /// </summary>
    private static string GetMountPath(string packageName)
    {
      return Environment.ExpandEnvironmentVariables(Path.Combine("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\MSIX", "Mount\\" + packageName));
    }

    private static string GetJunctionPath(string packageName)
    {
      return Environment.ExpandEnvironmentVariables(Path.Combine("%systemdrive%\\ProgramData\\Renvetor\\ProfileUnity\\Cache\\MSIX", "Packages\\" + packageName));
    }

    private static string GetProgramFilesAppxManifestXml(string packageName)
    {
      return Environment.ExpandEnvironmentVariables("%programfiles%\\WindowsApps\\" + packageName + "\\AppxManifest.xml");
    }

    /// <summary>
    /// Searches the whole tree under mountPath and returns the shortest matching path, or null when
    /// there is no match; ProcessLogon treats null as a failure.
    /// </summary>
    [Log(Args = true)]
    public virtual string FindAppxManifestXml(string mountPath)
    {
      List<string> searchResult = new List<string>();
      _safeFilesystemSearch.GetFiles(mountPath, "AppxManifest.xml", SearchOption.AllDirectories, searchResult);
      if (searchResult.Count == 0)
        return (string) null;
      // Sorting by string length picks the shallowest manifest: under root R,
      // R\Foo\AppxManifest.xml beats R\Foo\sub\AppxManifest.xml. OrderBy is stable, so hits of
      // equal length keep the order the search found them in.
      List<string> list = Enumerable.ToList<string>((IEnumerable<string>) Enumerable.OrderBy<string, int>((IEnumerable<string>) searchResult, (Func<string, int>) (f => f.Length)));
      _logManager.WriteDebug("found xml files:");
      foreach (string str in list)
        _logManager.WriteDebug("   " + str);
      return list[0];
    }

    /// <summary>
    /// Derives a volume GUID from the image path text that is the same on every call, so Unmount
    /// can recompute the GUID that Mount used without storing it; both must get the identical path
    /// string.
    /// </summary>
    private string GetVolumeGuid(string vhdPath)
    {
      string str = this._hashManager.HashString(vhdPath);
      this._logManager.WriteDebug("hash : " + str);
      // Normalizes the hash to the 32 characters Guid expects: a 40-character hash keeps its first
      // 32, and a 24-character hash gets eight trailing '0's.
      if (str.Length < 32)
        str = str.PadRight(32, '0');
      if (str.Length > 32)
        str = str.Substring(0, 32);
      // The 32-digit Guid form parses only when every character is a hex digit, so the hash text
      // must be hex or this throws FormatException.
      return new Guid(str).ToString();
    }

    [Log(Args = true)]
    public virtual void ProcessLogon(string finalPath)
    {
      this._logManager.WriteDebug("finalPath                  : " + finalPath);
      string packageName = Path.GetFileNameWithoutExtension(finalPath);
      this._logManager.WriteDebug("packageName                : " + packageName);
      try
      {
        string mountPath = GetMountPath(packageName);
        this._logManager.WriteDebug("mountPath                  : " + mountPath);
        this.Mount(finalPath, mountPath);
        string linkTarget = this.FindAppxManifestXml(mountPath);
        this._logManager.WriteDebug("mountPointAppxManifest     : " + linkTarget);
        if (linkTarget == null)
          throw new Exception("could not find mountPointAppxManifest");
        string linkPath = GetJunctionPath(packageName);
        string linkSource = Directory.GetParent(linkTarget).FullName;
        this._logManager.WriteDebug("link                       : " + linkPath);
        this._logManager.WriteDebug("target                     : " + linkSource);
        this.AddJunction(linkPath, linkSource);
        // Looks up the manifest again through the junction, so staging uses the junction path
        // rather than the mount path. If nothing is found there, path is null, GetParent throws,
        // and the catch below logs the error.
        string path = this.FindAppxManifestXml(linkPath);
        string directoryName = Directory.GetParent(path).FullName;
        this._logManager.WriteDebug("junctionAppxManifest       : " + path);
        this._logManager.WriteDebug("junctionAppxManifestParent : " + directoryName);
        // Staging returns 0 or 1, and that status is not checked here, so registration below runs
        // even after a reported staging failure.
        this._msixUtil.StagePackage(directoryName);
        string manifestXml = GetProgramFilesAppxManifestXml(packageName);
        this._logManager.WriteDebug("programFilesAppxManifest        : " + manifestXml);
        this._logManager.WriteDebug(string.Format("programFilesAppxManifest Exists : {0}", (object) File.Exists(manifestXml)));
        this._msixUtil.RegisterPackage(manifestXml);
      }
      catch (Exception ex)
      {
        // A failure anywhere in the sequence is logged as a warning and not rethrown; steps that
        // already succeeded, such as the mount or the junction, stay in place.
        this._logManager.WriteWarning(ex.GetType().Name + " " + ex.Message);
      }
    }

    /// <summary>
    /// Runs the teardown in reverse logon order. Each step is wrapped in TryEat, so a failure in
    /// one still lets the rest run. packageName goes to RemovePackage as a full name and also
    /// locates the junction.
    /// </summary>
    [Log(Args = true)]
    public virtual void ProcessLogoff(string finalPath, string packageName)
    {
      TryEat((Action) (() => this._msixUtil.RemovePackage(packageName)));
      string target = GetJunctionPath(packageName);
      TryEat((Action) (() => this.RemoveJunction(target)));
      TryEat((Action) (() => this.Unmount(finalPath)));
    }

    /// <summary>
    /// Mounts into a freshly emptied folder: any earlier contents are deleted recursively first.
    /// CIM images also need the volume GUID derived from their path; VHD and VHDX images go through
    /// the VHD command.
    /// </summary>
    [Log(Args = true)]
    protected virtual void Mount(string vhdPath, string mountPath)
    {
      if (Directory.Exists(mountPath))
        Directory.Delete(mountPath, true);
      Directory.CreateDirectory(mountPath);
      if (IsCim(vhdPath))
      {
        string volumeGuid = GetVolumeGuid(vhdPath);
        this._cimExeCommand.Mount(vhdPath, volumeGuid, mountPath);
      }
      else
        this._vhdExeCommand.Mount(vhdPath, mountPath);
    }

    /// <summary>
    /// Uses the same type dispatch as Mount. For CIM images the GUID is recomputed from vhdPath, so
    /// it must be the same string passed at logon. The mount folder itself is left on disk.
    /// </summary>
    [Log(Args = true)]
    protected virtual void Unmount(string vhdPath)
    {
      if (IsCim(vhdPath))
      {
        string volumeGuid = GetVolumeGuid(vhdPath);
        this._cimExeCommand.Unmount(vhdPath, volumeGuid);
      }
      else
        this._vhdExeCommand.Unmount(vhdPath, false);
    }

    [Log(Args = true)]
    protected virtual void AddJunction(string link, string target)
    {
      this.MklinkJunction(link, target);
    }

    [Log(Args = true)]
    protected virtual void RemoveJunction(string target)
    {
      this._junctionPoint.Delete(target);
    }

    [Log(Args = true)]
    protected virtual void MklinkJunction(string link, string target)
    {
      string directoryName = Path.GetDirectoryName(link) ?? "";
      if (!Directory.Exists(directoryName))
        Directory.CreateDirectory(directoryName);
      try
      {
        // Both paths are wrapped in double quotes on the cmd line, so a path that contains a quote
        // is refused with a warning and no junction is made.
        if ((link ?? "").Contains("\"") || (target ?? "").Contains("\""))
        {
          this._logManager.WriteWarning("Mklink skipped: path contains a quote character");
          return;
        }
        this._commandLineManager.RunAndLogOutput("cmd", "/C mklink /J \"" + link + "\" \"" + target + "\"");
      }
      catch (Exception ex)
      {
        this._logManager.WriteWarning("Mklink Exception: " + ex.GetType().Name + " " + ex.Message);
        this._logManager.WriteWarning(ex);
      }
    }

    private void TryEat(Action action)
    {
      try
      {
        action();
      }
      catch (Exception ex)
      {
        this._logManager.WriteInfo(ex.GetType().Name + " " + ex.Message + ", continuing");
      }
    }
  }
}
