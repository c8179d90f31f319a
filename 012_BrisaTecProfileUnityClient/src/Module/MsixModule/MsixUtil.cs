/*
 * Wraps the Windows package deployment API in blocking calls that logon and logoff can run in
 * sequence. AddPackage, StagePackage, RegisterPackage and RemovePackage each start an asynchronous
 * deployment on a new PackageManager and wait on an event that the operation's Completed handler
 * sets. They map the final status to 0 for success or 1 for failure, and log exceptions rather
 * than throw them. The query methods share one PackageManager and return null or 1 on errors. They
 * can log package details and users, translating SIDs to account names where possible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Management.Deployment;
using Windows.System;
using BrisaTec.ProfileUnity.Client.Framework.Logging;

namespace BrisaTec.ProfileUnity.Client.Module.MsixModule
{
  public class MsixUtil : IMsixUtil
  {
    /// <summary>
    /// Only the query methods use this shared instance; each deployment method constructs its own
    /// PackageManager per call.
    /// </summary>
    private readonly PackageManager _packageManager;
    private readonly ILogManager _logManager;

    public MsixUtil(ILogManager logManager)
    {
      this._packageManager = new PackageManager();
      this._logManager = logManager;
    }

    /// <summary>
    /// Installs a package from a file path or URI string and blocks until the install ends. Returns
    /// 1 for missing input, a deployment error, an unexpected final status or any exception, and 0
    /// for completion or cancellation.
    /// </summary>
    [Log(Args = true)]
    public virtual int AddPackage(string packageFileNameAndPath)
    {
      this._logManager.WriteDebug("Add Package Executing...");
      if (string.IsNullOrEmpty(packageFileNameAndPath))
      {
        this._logManager.WriteDebug("MSIX package file URI is missing");
        int num = 1;
        return num;
      }
      int num1 = 0;
      try
      {
        this._logManager.WriteDebug("Add Package - " + packageFileNameAndPath);
        // new Uri needs an absolute path or URI; a relative path throws UriFormatException, which
        // the catch turns into 1.
        IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> asyncInfo = new PackageManager().AddPackageAsync(new Uri(packageFileNameAndPath), (IEnumerable<Uri>) null, DeploymentOptions.None);
        // The event bridges the async operation to this thread: the Completed handler only signals
        // it, and the status is read after the wait.
        ManualResetEvent opCompletedEvent = new ManualResetEvent(false);
        asyncInfo.Completed = (AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress>) ((depProgress, status) => {
          opCompletedEvent.Set();
          return;
        });
        this._logManager.WriteDebug("Installing package {0}", packageFileNameAndPath);
        this._logManager.WriteDebug("Waiting for installation to complete...");
        // WaitOne has no timeout, so the call blocks for as long as the deployment runs.
        opCompletedEvent.WaitOne();
        // Status mapping: Error gives 1 after the error code and detail text are logged; Canceled
        // and Completed give 0; any other status, such as Started, gives 1.
        if (asyncInfo.Status == AsyncStatus.Error)
        {
          DeploymentResult results = asyncInfo.GetResults();
          this._logManager.WriteDebug("Installation Error: {0}", (object) asyncInfo.ErrorCode);
          this._logManager.WriteDebug("Detailed Error Text: {0}", results.ErrorText);
          num1 = 1;
        }
        else if (asyncInfo.Status == AsyncStatus.Canceled)
          this._logManager.WriteDebug("Installation Canceled");
        else if (asyncInfo.Status == AsyncStatus.Completed)
          this._logManager.WriteDebug("Installation succeeded!");
        else
        {
          num1 = 1;
          this._logManager.WriteDebug("Installation status unknown");
        }
      }
      catch (Exception ex)
      {
        this._logManager.WriteDebug("AddPackage failed, error message: {0}", (object) ex.Message);
        this._logManager.WriteDebug("Full Stacktrace: {0}", (object) ex.ToString());
        int num2 = 1;
        return num2;
      }
      return num1;
    }

    /// <summary>
    /// Uses the same blocking pattern and 0/1 result as AddPackage. At logon it receives the folder
    /// that holds the package manifest rather than a package file.
    /// </summary>
    [Log(Args = true)]
    public virtual int StagePackage(string packagePath)
    {
      this._logManager.WriteDebug("Stage Package Executing...");
      if (string.IsNullOrEmpty(packagePath))
      {
        this._logManager.WriteDebug("MSIX package file URI is missing");
        int num = 1;
        return num;
      }
      int num1 = 0;
      try
      {
        this._logManager.WriteDebug("Stage Package - " + packagePath);
        // StageInPlace asks the platform to use the files where they are, so the mounted image,
        // reached through the junction, stays the source of the package content.
        IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> asyncInfo = new PackageManager().StagePackageAsync(new Uri(packagePath), (IEnumerable<Uri>) null, DeploymentOptions.StageInPlace);
        ManualResetEvent opCompletedEvent = new ManualResetEvent(false);
        asyncInfo.Completed = (AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress>) ((depProgress, status) =>
        {
          opCompletedEvent.Set();
          return;
        });
        this._logManager.WriteDebug("Staging package {0}", packagePath);
        this._logManager.WriteDebug("Waiting for installation to complete...");
        opCompletedEvent.WaitOne();
        if (asyncInfo.Status == AsyncStatus.Error)
        {
          DeploymentResult results = asyncInfo.GetResults();
          this._logManager.WriteDebug("Staging Error: {0}", (object) asyncInfo.ErrorCode);
          this._logManager.WriteDebug("Detailed Error Text: {0}", results.ErrorText);
          num1 = 1;
        }
        else if (asyncInfo.Status == AsyncStatus.Canceled)
          this._logManager.WriteDebug("Staging Canceled");
        else if (asyncInfo.Status == AsyncStatus.Completed)
          this._logManager.WriteDebug("Staging succeeded!");
        else
        {
          num1 = 1;
          this._logManager.WriteDebug("Staging status unknown");
        }
      }
      catch (Exception ex)
      {
        this._logManager.WriteDebug("StagePackage failed, error message: {0}", (object) ex.Message);
        this._logManager.WriteDebug("Full Stacktrace: {0}", (object) ex.ToString());
        int num2 = 1;
        return num2;
      }
      return num1;
    }

    /// <summary>
    /// Registers a package from the path of its AppxManifest.xml, with the same blocking pattern
    /// and 0/1 result. The File.Exists check is only logged, so a missing manifest is left for the
    /// platform to report as an error.
    /// </summary>
    [Log(Args = true)]
    public virtual int RegisterPackage(string appxManifest)
    {
      this._logManager.WriteDebug("Register Package Executing...");
      if (string.IsNullOrEmpty(appxManifest))
      {
        this._logManager.WriteDebug("MSIX package file URI is missing");
        int num = 1;
        return num;
      }
      int num1 = 0;
      try
      {
        this._logManager.WriteDebug("Register Package - " + appxManifest);
        this._logManager.WriteDebug(string.Format("appxManifest: '{0}' exists:'{1}'", (object) appxManifest, (object) File.Exists(appxManifest)));
        IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> asyncInfo = new PackageManager().RegisterPackageAsync(new Uri(appxManifest), (IEnumerable<Uri>) null, DeploymentOptions.None);
        ManualResetEvent opCompletedEvent = new ManualResetEvent(false);
        asyncInfo.Completed = (AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress>) ((depProgress, status) =>
        {
          opCompletedEvent.Set();
          return;
        });
        this._logManager.WriteDebug("Registering package {0}", appxManifest);
        this._logManager.WriteDebug("Waiting for Registration to complete...");
        opCompletedEvent.WaitOne();
        if (asyncInfo.Status == AsyncStatus.Error)
        {
          DeploymentResult results = asyncInfo.GetResults();
          this._logManager.WriteDebug("Registration Error: {0}", (object) asyncInfo.ErrorCode);
          this._logManager.WriteDebug("Detailed Error Text: {0}", results.ErrorText);
          num1 = 1;
        }
        else if (asyncInfo.Status == AsyncStatus.Canceled)
          this._logManager.WriteDebug("Registration Canceled");
        else if (asyncInfo.Status == AsyncStatus.Completed)
          this._logManager.WriteDebug("Registration succeeded!");
        else
        {
          num1 = 1;
          this._logManager.WriteDebug("Registration status unknown");
        }
      }
      catch (Exception ex)
      {
        this._logManager.WriteDebug("RegisterPackage failed, error message: {0}", (object) ex.Message);
        this._logManager.WriteDebug("Full Stacktrace: {0}", (object) ex.ToString());
        int num2 = 1;
        return num2;
      }
      return num1;
    }

    /// <summary>
    /// Removes a package identified by its full name. The string reaches the platform unchanged, so
    /// a short name or display name will not match. Uses the same blocking pattern and 0/1 result
    /// as the other deployment calls.
    /// </summary>
    [Log(Args = true)]
    public virtual int RemovePackage(string packageName)
    {
      if (string.IsNullOrEmpty(packageName))
      {
        this._logManager.WriteDebug("RemovePackage failed: MSIX package name is missing.");
        int num = 1;
        return num;
      }
      string fullName = packageName;
      int num1 = 0;
      try
      {
        IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> asyncInfo = new PackageManager().RemovePackageAsync(fullName);
        ManualResetEvent opCompletedEvent = new ManualResetEvent(false);
        asyncInfo.Completed = (AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress>) ((depProgress, status) =>
        {
          opCompletedEvent.Set();
          return;
        });
        this._logManager.WriteDebug("Removing package {0}", fullName);
        this._logManager.WriteDebug("Waiting for removal to complete...");
        opCompletedEvent.WaitOne();
        if (asyncInfo.Status == AsyncStatus.Error)
        {
          DeploymentResult results = asyncInfo.GetResults();
          this._logManager.WriteDebug("Removal Error: {0}", (object) asyncInfo.ErrorCode);
          this._logManager.WriteDebug("Detailed Error Text: {0}", results.ErrorText);
          num1 = 1;
        }
        else if (asyncInfo.Status == AsyncStatus.Canceled)
          this._logManager.WriteDebug("Removal Canceled");
        else if (asyncInfo.Status == AsyncStatus.Completed)
          this._logManager.WriteDebug("Removal succeeded!");
        else
        {
          num1 = 1;
          this._logManager.WriteDebug("Removal status unknown");
        }
      }
      catch (Exception ex)
      {
        this._logManager.WriteDebug("RemovePackageSample failed, error message: {0}", (object) ex.Message);
        this._logManager.WriteDebug("Full Stacktrace: {0}", (object) ex.ToString());
        int num2 = 1;
        return num2;
      }
      return num1;
    }

    /// <summary>
    /// Lists packages for all users, or returns null on failure. With debug set, the sequence is
    /// walked here to log each package and its users; otherwise it is returned unwalked to the
    /// caller.
    /// </summary>
    [Log(Args = true)]
    public virtual IEnumerable<Package> GetPackages(bool debug = false)
    {
      IEnumerable<Package> source = (IEnumerable<Package>) null;
      try
      {
        // Listing packages for all users needs an elevated process; a denial surfaces as
        // UnauthorizedAccessException, which returns null below.
        source = (IEnumerable<Package>) this._packageManager.FindPackages();
        if (debug)
        {
          int num = 0;
          foreach (Package package in source)
          {
            DisplayPackageInfo(package, this._logManager);
            DisplayPackageUsers(this._packageManager, package, this._logManager);
            ++num;
          }
          // The count only reports an empty result in the log; the empty sequence itself is still
          // returned, so callers can tell "none found" from the null of a failed query.
          if (num < 1)
            this._logManager.WriteDebug("No packages were found.");
        }
      }
      catch (UnauthorizedAccessException ex)
      {
        this._logManager.WriteDebug("packageManager.FindPackages() failed because access was denied. This program must be run from an elevated command prompt.");
        return (IEnumerable<Package>) null;
      }
      catch (Exception ex)
      {
        this._logManager.WriteDebug("packageManager.FindPackages() failed, error message: {0}", (object) ex.Message);
        this._logManager.WriteDebug("Full Stacktrace: {0}", (object) ex.ToString());
        return (IEnumerable<Package>) null;
      }
      return source;
    }

    /// <summary>
    /// Works like GetPackages but for one user; the default empty SID asks the platform for the
    /// current user's packages.
    /// </summary>
    [Log(Args = true)]
    public virtual IEnumerable<Package> GetPackagesForUser(string userSID = "", bool debug = false)
    {
      IEnumerable<Package> source = (IEnumerable<Package>) null;
      try
      {
        source = this._packageManager.FindPackagesForUser(userSID);
        if (debug)
        {
          int num = 0;
          foreach (Package package in source)
          {
            DisplayPackageInfo(package, this._logManager);
            DisplayPackageUsers(this._packageManager, package, this._logManager);
            ++num;
          }
          if (num < 1)
            this._logManager.WriteDebug("No packages were found.");
        }
      }
      catch (UnauthorizedAccessException ex)
      {
        this._logManager.WriteDebug("packageManager.FindPackages() failed because access was denied. This program must be run from an elevated command prompt.");
        return (IEnumerable<Package>) null;
      }
      catch (Exception ex)
      {
        this._logManager.WriteDebug("packageManager.FindPackages() failed, error message: {0}", (object) ex.Message);
        this._logManager.WriteDebug("Full Stacktrace: {0}", (object) ex.ToString());
        return (IEnumerable<Package>) null;
      }
      return source;
    }

    /// <summary>
    /// Finds packages by name and publisher and returns the first match. Returns null when either
    /// input is empty, nothing matches or the query fails.
    /// </summary>
    [Log(Args = true)]
    public virtual Package GetPackage(string inputPackageName, string inputPublisherName, bool debug = false)
    {
      if (string.IsNullOrEmpty(inputPackageName))
      {
        this._logManager.WriteDebug("GetPackage failed: Missing package name.");
        return (Package) null;
      }
      if (string.IsNullOrEmpty(inputPublisherName))
      {
        this._logManager.WriteDebug("GetPackage failed: Missing publisher name.");
        return (Package) null;
      }
      try
      {
        // ToList runs the query inside the try, so enumeration errors are caught here. When
        // several versions or architectures match, First returns whichever the platform listed
        // first.
        List<Package> list = Enumerable.ToList<Package>((IEnumerable<Package>) this._packageManager.FindPackages(inputPackageName, inputPublisherName));
        if (!Enumerable.Any<Package>((IEnumerable<Package>) list))
        {
          this._logManager.WriteDebug("No packages were found.");
          return (Package) null;
        }
        if (debug)
        {
          foreach (Package package in list)
          {
            DisplayPackageInfo(package, this._logManager);
            DisplayPackageUsers(this._packageManager, package, this._logManager);
          }
        }
        return Enumerable.First<Package>((IEnumerable<Package>) list);
      }
      catch (UnauthorizedAccessException ex)
      {
        this._logManager.WriteDebug("packageManager.FindPackages() failed because access was denied. This program must be run from an elevated command prompt.");
        return (Package) null;
      }
      catch (Exception ex)
      {
        this._logManager.WriteDebug("packageManager.FindPackages() failed, error message: {0}", (object) ex.Message);
        this._logManager.WriteDebug("Full Stacktrace: {0}", (object) ex.ToString());
        return (Package) null;
      }
    }

    /// <summary>
    /// This overload, keyed by user SID, only logs. It writes every package of that user to the
    /// debug log with no debug flag gating it, and returns 0 or 1 rather than a package.
    /// </summary>
    [Log(Args = true)]
    public virtual int GetPackage(string inputUserSecurityId)
    {
      if (string.IsNullOrEmpty(inputUserSecurityId))
      {
        this._logManager.WriteDebug("GetPackage failed: Missing security id.");
        int num = 1;
        return num;
      }
      try
      {
        IEnumerable<Package> findPackagesForUser = this._packageManager.FindPackagesForUser(inputUserSecurityId);
        int num = 0;
        foreach (Package inputPackage in findPackagesForUser)
        {
          DisplayPackageInfo(inputPackage, this._logManager);
          ++num;
        }
        // An empty result is logged but still returns 0; only missing input or an exception gives
        // 1.
        if (num < 1)
          this._logManager.WriteDebug("No packages were found.");
      }
      catch (UnauthorizedAccessException ex)
      {
        this._logManager.WriteDebug("packageManager.FindPackagesForUser() failed because access was denied.");
        int num = 1;
        return num;
      }
      catch (Exception ex)
      {
        this._logManager.WriteDebug("packageManager.FindPackagesForUser() failed, error message: {0}", (object) ex.Message);
        this._logManager.WriteDebug("Full Stacktrace: {0}", (object) ex.ToString());
        int num = 1;
        return num;
      }
      return 0;
    }

    /// <summary>
    /// Returns the user entries for a package full name. There is no catch here, so query errors
    /// reach the caller.
    /// </summary>
    [Log(Args = true)]
    public virtual List<PackageUserInformation> GetPackageUsers(string packageFullName)
    {
      return Enumerable.ToList<PackageUserInformation>((IEnumerable<PackageUserInformation>) this._packageManager.FindUsers(packageFullName));
    }

    [Log(Args = true)]
    public virtual List<string> GetPackageUserNames(string packageFullName)
    {
      List<string> stringList = new List<string>();
      foreach (PackageUserInformation user in this._packageManager.FindUsers(packageFullName))
        stringList.Add(SidToAccountName(user.UserSecurityId));
      return stringList;
    }

    /// <summary>
    /// Logs the account name of each user who has the package; only the debug listings call this.
    /// </summary>
    private static void DisplayPackageUsers(PackageManager packageManager, Package package, ILogManager logManager)
    {
      IEnumerable<PackageUserInformation> packageUserInformations = packageManager.FindUsers(package.Id.FullName);
      logManager.WriteDebug("Users: ");
      foreach (PackageUserInformation user in packageUserInformations)
        logManager.WriteDebug("{0} ", (object) SidToAccountName(user.UserSecurityId));
    }

    /// <summary>
    /// Translates a SID string to a DOMAIN\name account. Only IdentityNotMappedException is
    /// absorbed, returning the SID as given; a malformed SID string makes the SecurityIdentifier
    /// constructor throw before the try.
    /// </summary>
    private static string SidToAccountName(string sidString)
    {
      SecurityIdentifier securityIdentifier = new SecurityIdentifier(sidString);
      try
      {
        return ((IdentityReference) securityIdentifier.Translate(typeof (NTAccount))).ToString();
      }
      catch (IdentityNotMappedException ex)
      {
        return sidString;
      }
    }

    /// <summary>
    /// Writes one package's identity, version, publisher, install location, architecture and
    /// framework flag to the debug log.
    /// </summary>
    private static void DisplayPackageInfo(Package package, ILogManager logManager)
    {
      logManager.WriteDebug("Name: {0}", (object) package.Id.Name);
      logManager.WriteDebug("FullName: {0}", (object) package.Id.FullName);
      // The version is logged as its four parts; for example, Major 1, Minor 2, Build 0, Revision
      // 5 gives 1.2.0.5.
      logManager.WriteDebug("Version: {0}.{1}.{2}.{3}", (object) package.Id.Version.Major, (object) package.Id.Version.Minor, (object) package.Id.Version.Build, (object) package.Id.Version.Revision);
      logManager.WriteDebug("Publisher: {0}", (object) package.Id.Publisher);
      logManager.WriteDebug("PublisherId: {0}", (object) package.Id.PublisherId);
      logManager.WriteDebug("Installed Location: {0}", (object) package.InstalledLocation.Path);
      // Enum.GetName turns the architecture value into its name, such as X64; a value with no
      // defined name yields null, which is logged as empty text.
      logManager.WriteDebug("Architecture: {0}", (object) Enum.GetName(typeof (ProcessorArchitecture), (object) package.Id.Architecture));
      logManager.WriteDebug("IsFramework: {0}", (object) package.IsFramework);
    }
  }
}
