/*
 * Wraps an underlying object that does the process and thread filtering work, and exposes it as a
 * Component with properties, methods and events. Public properties and methods forward to obj and
 * turn its _ci failures into CBFSFilterCbprocessException. The constructor hands the instance
 * itself to the underlying object. The Fire methods raise events by copying their arguments into
 * fresh event data, running the subscribed handler, and copying writable fields back through
 * one-element arrays. Handler exceptions are reported through OnError and passed to obj._5F
 * instead of being thrown to the caller of the Fire method.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace callback.CBFSFilter
{
/// <summary>
///   Handles all errors emitted by Cbprocess.
/// </summary>
public class CBFSFilterCbprocessException : CBFSFilterException {

  public CBFSFilterCbprocessException() : base() { }
  public CBFSFilterCbprocessException(string msg) : base(msg) { }
  public CBFSFilterCbprocessException(string msg, Exception e) : base(msg, e) { }

  /// <summary>
  /// Used by every catch block in Cbprocess to turn a _ci failure into this public type by passing
  /// it to the base constructor.
  /// </summary>
  internal CBFSFilterCbprocessException(cbf200__P._ci e) : base(e) {}

}

/// <summary>
///   Filters process and thread operations.
/// </summary>
public class Cbprocess : Component, cbf200__P._kL {
  /// <summary>
  /// Every public member forwards to this object; if the constructor's call fails the constructor
  /// throws.
  /// </summary>
  private cbf200__P._DH obj;
  /// <summary>
  /// Created before obj because the constructor passes it to the underlying object along with this
  /// instance.
  /// </summary>
  private object syncObj;
  /// <summary>
  /// Set only by the context constructor and otherwise left null.
  /// </summary>
  private object uiContext;

  /// <summary>
  /// Both the parameterless constructor and the context constructor delegate with an empty runtime
  /// license string.
  /// </summary>
  public Cbprocess() : this("") { }

  /// <summary>
  /// The chained constructor runs first, so obj already exists when the context is stored. If that
  /// constructor fails, uiContext is never set.
  /// </summary>
  public Cbprocess(object context) : this("") {
    uiContext = context;
  }

  public Cbprocess(string rtk) {
    // A failure inside the underlying object is raised here as CBFSFilterCbprocessException,
    // so construction fails at once.
    try {
      syncObj = new object();
      // Receives this instance, so the underlying object holds a reference back to the component.
      obj = new cbf200__P._DH(this, syncObj, rtk);
      // These four calls push the same starting values that the Altitude, SerializeEvents,
      // StrictAltitude and Tag properties declare with DefaultValue (400055, false, false, 0).
      // Change both together, or the declared defaults will disagree with the real initial state.
      obj._qI(400055);
      obj._0c(false);
      obj._fb(false);
      obj._zp(0L);
    } catch (cbf200__P._ci ex) {
      throw new CBFSFilterCbprocessException(ex);
    }
  }

  /// <summary>
  /// Releases the underlying object, which is the only resource this class frees itself.
  /// </summary>
  private void MyDispose() {
    obj.Dispose();
  }

  /// <summary>
  /// Runs whether disposing is true or false. The finally makes Component cleanup happen even if
  /// obj.Dispose throws, though that exception still propagates.
  /// </summary>
  protected override void Dispose(bool disposing) {
    try {
      MyDispose();
    } finally {
      base.Dispose(disposing);
    }
  }

  [DefaultValue("")]
  [Category("CBProcess")]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense {
    // A null from the underlying object is reported as an empty string, matching the declared
    // default of "".
    get { return obj._qO() ?? ""; }
    set { obj._sJ(value); }
  }

  [Description("Information about the component. Click to visit the product web page.")]
  [DefaultValue("CBFS Filter 2020 - www.filter-vendor.example")]
  public string About {
    // The setter discards any assigned value, so reading always returns this constant.
    get { return "CBFS Filter 2020 [Build 8351]"; }
    set { }
  }

  // Events

  [Description("Fires if an unhandled error occurs during an event.")]
  public event OnErrorHandler OnError;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    // With no subscriber nothing is built, so obj._qG is not called.
    if (OnError == null) return;
    CbprocessErrorEventArgs e = new CbprocessErrorEventArgs();
    e.Charset = obj._qG();
    e._ErrorCode = errorCode;
    e._Description = description;
    // A throwing Error handler is not routed back into OnError. Its exception is wrapped with code
    // -1 and handed to obj._5F, so it cannot retrigger itself.
    try {
      OnError(this, e);
    } catch (Exception ex) {
      cbf200__P._ci err = new cbf200__P._ci(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
      obj._5F(err);
    }
  }

  [Description("Fires when a process is being created.")]
  public event OnProcessCreationHandler OnProcessCreation;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireProcessCreation(int processId, int parentProcessId, int creatingProcessId, int creatingThreadId, string processName, string imageFileName, bool fileOpenNameAvailable, string commandLine, int[] resultCode) {
    // Each event raiser here follows the same order: return if there is no handler, copy the
    // arguments into fresh event data, seed the writable fields from the one-element arrays, run
    // the handler, then copy those fields back. With no subscriber the arrays are left untouched.
    // An empty array throws IndexOutOfRangeException at the seeding step.
    if (OnProcessCreation == null) return;
    CbprocessProcessCreationEventArgs e = new CbprocessProcessCreationEventArgs();
    e.Charset = obj._qG();
    e._ProcessId = processId;
    e._ParentProcessId = parentProcessId;
    e._CreatingProcessId = creatingProcessId;
    e._CreatingThreadId = creatingThreadId;
    e._ProcessName = processName;
    e._ImageFileName = imageFileName;
    e._FileOpenNameAvailable = fileOpenNameAvailable;
    e._CommandLine = commandLine;
    e._ResultCode = resultCode[0];
    try {
      OnProcessCreation(this, e);
    } catch (Exception ex) {
      // After HandleEventException returns, execution continues to the copy-back below, so any
      // ResultCode the handler set before throwing is still returned.
      HandleEventException("ProcessCreation", ex);
    }
    // The int[] acts as an in/out slot. For example, resultCode[0] = 0 going in and a handler
    // setting e.ResultCode = 5 leaves resultCode[0] == 5 for the caller.
    resultCode[0] = e._ResultCode;
  }

  [Description("Fires when a process handle is being created or duplicated.")]
  public event OnProcessHandleOperationHandler OnProcessHandleOperation;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireProcessHandleOperation(bool duplication, int processId, int originatorProcessId, int originatorThreadId, int sourceProcessId, int targetProcessId, int originalDesiredAccess, int[] desiredAccess, int[] resultCode) {
    if (OnProcessHandleOperation == null) return;
    CbprocessProcessHandleOperationEventArgs e = new CbprocessProcessHandleOperationEventArgs();
    e.Charset = obj._qG();
    e._Duplication = duplication;
    e._ProcessId = processId;
    e._OriginatorProcessId = originatorProcessId;
    e._OriginatorThreadId = originatorThreadId;
    e._SourceProcessId = sourceProcessId;
    e._TargetProcessId = targetProcessId;
    e._OriginalDesiredAccess = originalDesiredAccess;
    // Worked example: desiredAccess[0] = 12 and originalDesiredAccess = 12 go in. A handler that
    // sets e.DesiredAccess = 4 makes desiredAccess[0] read 4 afterwards, while
    // e.OriginalDesiredAccess stays 12 throughout.
    e._DesiredAccess = desiredAccess[0];
    e._ResultCode = resultCode[0];
    try {
      OnProcessHandleOperation(this, e);
    } catch (Exception ex) {
      HandleEventException("ProcessHandleOperation", ex);
    }
    // Both slots are written back even when the handler threw, because the catch above does not
    // rethrow.
    desiredAccess[0] = e._DesiredAccess;
    resultCode[0] = e._ResultCode;
  }

  [Description("Fires when a process is being terminated.")]
  public event OnProcessTerminationHandler OnProcessTermination;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireProcessTermination(int processId, string processName, int[] resultCode) {
    if (OnProcessTermination == null) return;
    CbprocessProcessTerminationEventArgs e = new CbprocessProcessTerminationEventArgs();
    e.Charset = obj._qG();
    e._ProcessId = processId;
    e._ProcessName = processName;
    e._ResultCode = resultCode[0];
    try {
      OnProcessTermination(this, e);
    } catch (Exception ex) {
      HandleEventException("ProcessTermination", ex);
    }
    resultCode[0] = e._ResultCode;
  }

  [Description("Fires when a thread is being created.")]
  public event OnThreadCreationHandler OnThreadCreation;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireThreadCreation(int processId, int threadId, int creatingProcessId, int creatingThreadId, int[] resultCode) {
    if (OnThreadCreation == null) return;
    CbprocessThreadCreationEventArgs e = new CbprocessThreadCreationEventArgs();
    e.Charset = obj._qG();
    e._ProcessId = processId;
    e._ThreadId = threadId;
    e._CreatingProcessId = creatingProcessId;
    e._CreatingThreadId = creatingThreadId;
    e._ResultCode = resultCode[0];
    try {
      OnThreadCreation(this, e);
    } catch (Exception ex) {
      HandleEventException("ThreadCreation", ex);
    }
    resultCode[0] = e._ResultCode;
  }

  [Description("Fires when a thread handle is being created or duplicated.")]
  public event OnThreadHandleOperationHandler OnThreadHandleOperation;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireThreadHandleOperation(bool duplication, int processId, int threadId, int originatorProcessId, int originatorThreadId, int sourceProcessId, int targetProcessId, int originalDesiredAccess, int[] desiredAccess, int[] resultCode) {
    if (OnThreadHandleOperation == null) return;
    CbprocessThreadHandleOperationEventArgs e = new CbprocessThreadHandleOperationEventArgs();
    e.Charset = obj._qG();
    e._Duplication = duplication;
    e._ProcessId = processId;
    e._ThreadId = threadId;
    e._OriginatorProcessId = originatorProcessId;
    e._OriginatorThreadId = originatorThreadId;
    e._SourceProcessId = sourceProcessId;
    e._TargetProcessId = targetProcessId;
    e._OriginalDesiredAccess = originalDesiredAccess;
    // Uses the same seeding and copy-back as the process handle case. desiredAccess and resultCode
    // are separate arrays, and each is updated on its own.
    e._DesiredAccess = desiredAccess[0];
    e._ResultCode = resultCode[0];
    try {
      OnThreadHandleOperation(this, e);
    } catch (Exception ex) {
      HandleEventException("ThreadHandleOperation", ex);
    }
    desiredAccess[0] = e._DesiredAccess;
    resultCode[0] = e._ResultCode;
  }

  [Description("Fires when a thread is being terminated.")]
  public event OnThreadTerminationHandler OnThreadTermination;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireThreadTermination(int processId, int threadId, int[] resultCode) {
    if (OnThreadTermination == null) return;
    CbprocessThreadTerminationEventArgs e = new CbprocessThreadTerminationEventArgs();
    e.Charset = obj._qG();
    e._ProcessId = processId;
    e._ThreadId = threadId;
    e._ResultCode = resultCode[0];
    try {
      OnThreadTermination(this, e);
    } catch (Exception ex) {
      HandleEventException("ThreadTermination", ex);
    }
    resultCode[0] = e._ResultCode;
  }

  [Description("Fires just after a new worker thread is created.")]
  public event OnWorkerThreadCreationHandler OnWorkerThreadCreation;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireWorkerThreadCreation(int[] resultCode) {
    // Worker-thread creation carries no data other than the in/out result code.
    if (OnWorkerThreadCreation == null) return;
    CbprocessWorkerThreadCreationEventArgs e = new CbprocessWorkerThreadCreationEventArgs();
    e.Charset = obj._qG();
    e._ResultCode = resultCode[0];
    try {
      OnWorkerThreadCreation(this, e);
    } catch (Exception ex) {
      HandleEventException("WorkerThreadCreation", ex);
    }
    resultCode[0] = e._ResultCode;
  }

  [Description("Fires just before a worker thread is terminated.")]
  public event OnWorkerThreadTerminationHandler OnWorkerThreadTermination;

  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireWorkerThreadTermination() {
    // Like FireError, this raiser has no in/out slot, so nothing is copied back after the handler
    // runs.
    if (OnWorkerThreadTermination == null) return;
    CbprocessWorkerThreadTerminationEventArgs e = new CbprocessWorkerThreadTerminationEventArgs();
    e.Charset = obj._qG();
    try {
      OnWorkerThreadTermination(this, e);
    } catch (Exception ex) {
      HandleEventException("WorkerThreadTermination", ex);
    }
  }

  /// <summary>
  /// Shared catch path for every raiser except FireError. The handler's exception becomes a _ci
  /// with code -1 and a message naming the event, is raised through OnError, and is then handed to
  /// obj._5F. An exception thrown by an OnError handler at this point is not caught, so it leaves
  /// before obj._5F runs and before the raiser copies results back.
  /// </summary>
  private void HandleEventException(string eventName, Exception ex) {
    cbf200__P._ci err = new cbf200__P._ci(ex, -1, "An unhandled error occurred in the " + eventName + " event handler: " + ex.Message);
    ReportEventError(err);
    obj._5F(err);
  }

  private void ReportEventError(cbf200__P._ci ce) {
    if (OnError == null) return;
    // Unlike FireError, this builds the event data without setting Charset, so Charset stays null.
    // The code and text come from the _ci object, not from parameters.
    CbprocessErrorEventArgs e = new CbprocessErrorEventArgs();
    e._ErrorCode = ce._cg();
    e._Description = ce._YB();
    OnError(this, e);
  }

  // Properties

  [Category("CBProcess")]
  [Description("Whether the component is active and processing requests.")]
  [DefaultValue(false)]
  public bool Active {
    get {
      // No setter is exposed. As with every property below, a _ci from the underlying object is
      // rethrown as CBFSFilterCbprocessException.
      try { return obj._Yp(); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
  }

  [Category("CBProcess")]
  [Description("The altitude the component's system driver should use.")]
  [DefaultValue(400055)]
  public int Altitude {
    get {
      // The getter and setter both go through the underlying object and no value is cached in this
      // class, so each read reflects its current state.
      try { return obj._ud(); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
    set {
      try { obj._qI(value); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
  }

  [Category("CBProcess")]
  [Description("Whether events should be fired on a single worker thread, or many.")]
  [DefaultValue(false)]
  public bool SerializeEvents {
    get {
      try { return obj._Uc(); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
    set {
      try { obj._0c(value); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
  }

  [Category("CBProcess")]
  [Description("How to behave if the specified altitude is already in use.")]
  [DefaultValue(false)]
  public bool StrictAltitude {
    get {
      try { return obj._tf(); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
    set {
      try { obj._fb(value); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
  }

  [Category("CBProcess")]
  [Description("Stores application-defined data specific to this instance of the component.")]
  [DefaultValue(0L)]
  public long Tag {
    // The value is kept by the underlying object, and nothing else in this class reads it.
    get {
      try { return obj._Le(); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
    set {
      try { obj._zp(value); }
      catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
    }
  }

  // Methods

  public void AddFilteredProcessById(int processId, bool includeChildren) {
    // Each method below is a one-line forward to obj. Only _ci exceptions are converted, so any
    // other exception type passes through unchanged.
    try { obj._Mh(processId, includeChildren); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public void AddFilteredProcessByName(string processName, bool includeChildren) {
    try { obj._7i(processName, includeChildren); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public void AddIgnoredProcessById(int processId, bool includeChildren) {
    try { obj._SJ(processId, includeChildren); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public void AddIgnoredProcessByName(string processName, bool includeChildren) {
    try { obj._Ml(processName, includeChildren); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public string Config(string configurationString) {
    // "NodeID" is answered by a static helper without touching obj and outside the try, so a
    // failure there is not wrapped in CBFSFilterCbprocessException. The match is exact and
    // case-sensitive, and a null string fails it and goes to obj.
    if (configurationString == "NodeID") return cbf200__P._Mo._Ae();
    try { return obj._RH(configurationString); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public int GetDriverStatus(string productGUID) {
    try { return obj._uG(productGUID); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public long GetDriverVersion(string productGUID) {
    try { return obj._5m(productGUID); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public long GetOriginatorToken() {
    try { return obj._QL(); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public string GetProcessName(int processId) {
    try { return obj._de(processId); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public void Initialize(string productGUID) {
    try { obj._uj(productGUID); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public bool Install(string cabFileName, string productGUID, string pathToInstall, int flags) {
    try { return obj._2G(cabFileName, productGUID, pathToInstall, flags); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  /// <summary>
  /// The removal methods take only the id or the name, with no includeChildren flag.
  /// </summary>
  public void RemoveFilteredProcessById(int processId) {
    try { obj._dB(processId); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public void RemoveFilteredProcessByName(string processName) {
    try { obj._UM(processName); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public void RemoveIgnoredProcessById(int processId) {
    try { obj._BG(processId); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public void RemoveIgnoredProcessByName(string processName) {
    try { obj._En(processName); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public bool ResetTimeout(int timeout) {
    try { return obj._Yn(timeout); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public bool ShutdownSystem(string shutdownPrompt, int timeout, bool forceCloseApps, bool reboot) {
    try { return obj._xb(shutdownPrompt, timeout, forceCloseApps, reboot); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  /// <summary>
  /// The timeout is passed through unchanged, and this class does no range check on it.
  /// </summary>
  public void StartFilter(int timeout) {
    try { obj._Gn(timeout); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public void StopFilter() {
    try { obj._Im(); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  public bool Uninstall(string cabFileName, string productGUID, string installedPath, int flags) {
    try { return obj._zL(cabFileName, productGUID, installedPath, flags); }
    catch (cbf200__P._ci ex) { throw new CBFSFilterCbprocessException(ex); }
  }

  // Delegates

  public delegate void OnErrorHandler(object sender, CbprocessErrorEventArgs e);
  /// <summary>
  /// Every event has its own delegate type taking the sender and the matching event data, and the
  /// raisers always pass this component as the sender.
  /// </summary>
  public delegate void OnProcessCreationHandler(object sender, CbprocessProcessCreationEventArgs e);
  public delegate void OnProcessHandleOperationHandler(object sender, CbprocessProcessHandleOperationEventArgs e);
  public delegate void OnProcessTerminationHandler(object sender, CbprocessProcessTerminationEventArgs e);
  public delegate void OnThreadCreationHandler(object sender, CbprocessThreadCreationEventArgs e);
  public delegate void OnThreadHandleOperationHandler(object sender, CbprocessThreadHandleOperationEventArgs e);
  public delegate void OnThreadTerminationHandler(object sender, CbprocessThreadTerminationEventArgs e);
  public delegate void OnWorkerThreadCreationHandler(object sender, CbprocessWorkerThreadCreationEventArgs e);
  public delegate void OnWorkerThreadTerminationHandler(object sender, CbprocessWorkerThreadTerminationEventArgs e);
}
}
