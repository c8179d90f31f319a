/*
 * Exposes a registry-event component: most of its properties and methods forward to one inner
 * object, obj, and its public Fire methods raise the matching .NET events. Each Fire method copies
 * its plain arguments, and element 0 of each one-element array, into a fresh event-args object. It
 * then runs the handlers and copies the args back, so those arrays act as in-out slots between the
 * caller and the handlers. A handler exception is caught, wrapped, sent to OnError through
 * ReportEventError and handed to obj instead of being rethrown.
 */
namespace callback.CBFSFilter {

#pragma warning disable CS1591

using System;
using cbf200__P.Extensions;

/// <summary>
/// Deriving from Component lets the Category, Description and DefaultValue attributes below appear
/// in a designer, and routes disposal through the Dispose(bool) override. Each event is a
/// field-like event, so a Fire method can test it for null and invoke it directly.
/// </summary>
public class Cbregistry : System.ComponentModel.Component, cbf200__P._KN {

  #region Private Infrastructure
    /// <summary>
    /// The inner object that the forwarding members call. It receives this component, syncObj and
    /// the runtime license key, is assigned only in the constructor, and is disposed by MyDispose.
    /// </summary>
    private cbf200__P._jJ obj;
    /// <summary>
    /// Lock object created just before obj and passed to it. No member of this class locks on it
    /// itself, so it is shared only with obj.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Set only by the constructor that takes a context. It stays null with the other two
    /// constructors and is never passed to obj.
    /// </summary>
    private object uiContext;

    /// <summary>
    /// Chains to the string constructor with an empty runtime license key, so obj is built exactly
    /// as it would be for an explicit empty key.
    /// </summary>
    public Cbregistry() : this("") {}
    /// <summary>
    /// Runs the string constructor with an empty key first, so obj already exists when the context
    /// is stored. The context is kept only in uiContext and does not reach obj.
    /// </summary>
    public Cbregistry(object context) : this("") {
        uiContext = context;
    }

    private string asyncMethodName = "";

  /// <summary>
  /// The rtk argument goes to obj unchanged. A string argument always selects this overload rather
  /// than the object one, because string is the more specific match, so a string meant as a context
  /// is taken as a license key.
  /// </summary>
  public Cbregistry(string rtk) {
    // A cbf200__P._ci thrown during setup is raised as CBFSFilterCbregistryException, so
    // construction fails at once.
    try {
      // syncObj must exist before obj is built, since obj takes it as a constructor argument.
      syncObj = new object();
      obj = new cbf200__P._jJ(this, syncObj, rtk);
      // These three calls are the ones the Altitude, SerializeEvents and Tag setters make. A new
      // instance therefore starts at 0, false and 0L, which match those properties' DefaultValue
      // attributes.
      obj._De(0);
      obj._oE(false);
      obj._vG(0L);
    }catch(cbf200__P._ci ex){
      throw new CBFSFilterCbregistryException(ex);
    }
  }

  /// <summary>
  /// Disposes only obj; syncObj and uiContext are simply left referenced by this instance.
  /// </summary>
  private void MyDispose() {
    obj.Dispose();
  }

  /// <summary>
  /// The disposing flag is not consulted, so obj is disposed on both paths. base.Dispose sits in
  /// finally so that the Component base still runs when obj.Dispose throws, and that exception then
  /// continues to the caller.
  /// </summary>
  protected override void Dispose(bool disposing) {
    try {
      MyDispose();
    }finally{
      base.Dispose(disposing);
    }
  }
  #endregion

  #region Properties

  /// <summary>
  /// Reads and writes go straight to obj without the try/catch the later properties use, so an
  /// inner exception leaves unwrapped. A null from obj is reported as the empty string, which
  /// matches the DefaultValue.
  /// </summary>
  [System.ComponentModel.DefaultValue("")]
  [System.ComponentModel.Category("CBRegistry")]
  [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense {
    get { return obj._go()??""; }
    // The assigned value, null included, is passed to obj as given, with no check here.
    set { obj._sk(value); }
  }

  /// <summary>
  /// The getter returns a constant and the setter discards its value, so assigning About never
  /// changes what is read back.
  /// </summary>
  [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
  [System.ComponentModel.DefaultValue("CBFS Filter 2020 - www.filtervendor.example")]
  public string About {
    get { return "CBFS Filter 2020 [Build 8351]"; }
    set {}
  }

  #endregion
  #region Event Declarations

  /// <summary>
  /// Raised through FireAfterCloseKey, which passes handlers only the key context and a result-code
  /// slot.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry key is closed.")]
  public event OnAfterCloseKeyHandler OnAfterCloseKey;
  /// <summary>
  /// Template for every Fire method below. Each array parameter is a one-element slot: element 0 is
  /// copied into the args before the handlers run, and the args field is copied back afterwards.
  /// Example: with resultCode = {0}, if the handlers leave the args' _ResultCode at 5,
  /// resultCode[0] is 5 when this method returns. Plain parameters such as keyContext go in by
  /// value and are never returned.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterCloseKey(IntPtr keyContext, int[] resultCode) {
    // With no subscriber the method returns at once: no args object is built and no slot is read
    // or written. With a subscriber, a null or empty array throws while the args are being filled,
    // which is before any handler runs and outside the try.
    if (OnAfterCloseKey != null) {
      CbregistryAfterCloseKeyEventArgs e = new CbregistryAfterCloseKeyEventArgs();
      // Charset is read from obj on every call rather than cached, so each event carries whatever
      // obj._8K() returns at that moment.
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._ResultCode = resultCode[0];
      // A multicast event stops at the first handler that throws, so later subscribers are skipped
      // for that event. The exception is wrapped with code -1 and a message naming the event,
      // reported through ReportEventError, then passed to obj._ae. It is not rethrown here, so the
      // method goes on to the copy-back.
      try {
        OnAfterCloseKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterCloseKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      // The copy-back runs after the catch, so a value a handler set on the args before throwing
      // still reaches resultCode[0].
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Handlers see the outcome status and the new handle, its context and the granted access. They
  /// may change any of these, along with stopFiltering and resultCode.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry key is created.")]
  public event OnAfterCreateKeyHandler OnAfterCreateKey;
  /// <summary>
  /// keyContext is the only input passed by value. The six slots are each read before the handlers
  /// and written after them, in the same order.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterCreateKey(IntPtr keyContext, int[] status, long[] keyHandle, IntPtr[] keyHandleContext, int[] grantedAccess, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterCreateKey != null) {
      CbregistryAfterCreateKeyEventArgs e = new CbregistryAfterCreateKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._KeyHandle = keyHandle[0];
      e._KeyHandleContext = keyHandleContext[0];
      e._GrantedAccess = grantedAccess[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterCreateKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterCreateKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      // Every slot is overwritten even when no handler touched it. The value written is then the
      // one read in above, so untouched slots round-trip unchanged.
      status[0] = e._Status;
      keyHandle[0] = e._KeyHandle;
      keyHandleContext[0] = e._KeyHandleContext;
      grantedAccess[0] = e._GrantedAccess;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Carries status plus processed, stopFiltering and resultCode slots. AfterDeleteValue,
  /// AfterRenameKey, AfterSetKey and AfterSetValue use the same four slots and the same copy-back.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry key is deleted.")]
  public event OnAfterDeleteKeyHandler OnAfterDeleteKey;
  /// <summary>
  /// keyContext goes in by value. A handler changes the status the caller sees by changing the
  /// args' _Status, because status[0] is written back at the end.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterDeleteKey(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterDeleteKey != null) {
      CbregistryAfterDeleteKeyEventArgs e = new CbregistryAfterDeleteKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterDeleteKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterDeleteKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// No value name reaches the handlers here; only keyContext identifies the key.
  /// FireBeforeDeleteValue, by contrast, passes valueName.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry value is deleted.")]
  public event OnAfterDeleteValueHandler OnAfterDeleteValue;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterDeleteValue(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterDeleteValue != null) {
      CbregistryAfterDeleteValueEventArgs e = new CbregistryAfterDeleteValueEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterDeleteValue(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterDeleteValue event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Delivers one subkey's data for the position given by index. index and validFields are passed
  /// by value and never returned, whereas every field value and flag is a slot a handler may
  /// rewrite.
  /// </summary>
  [System.ComponentModel.Description("Fires after a subkey's information is retrieved during key enumeration.")]
  public event OnAfterEnumerateKeyHandler OnAfterEnumerateKey;
  /// <summary>
  /// Eighteen array slots are read in one list and written back in a second list in the same order.
  /// A slot added to the read list but not to the write-back list loses the handler's change. The
  /// reverse leaves handlers seeing the args default instead of the caller's value.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterEnumerateKey(IntPtr keyContext, int[] status, int index, int validFields, DateTime[] lastWriteTime, string[] name, string[] className, int[] subKeys, int[] maxNameLength, int[] maxClassNameLength, int[] values, int[] maxValueNameLength, int[] maxValueDataSize, bool[] virtualizationCandidate, bool[] virtualizationEnabled, bool[] virtualTarget, bool[] virtualStore, bool[] virtualSource, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterEnumerateKey != null) {
      CbregistryAfterEnumerateKeyEventArgs e = new CbregistryAfterEnumerateKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._Index = index;
      e._ValidFields = validFields;
      // lastWriteTime is a DateTime slot, so a handler can replace the timestamp as well as the
      // counts and flags below.
      e._LastWriteTime = lastWriteTime[0];
      // String slots are copied as references with no null check or conversion, so a null name
      // passes to the handler and back unchanged.
      e._Name = name[0];
      e._ClassName = className[0];
      e._SubKeys = subKeys[0];
      e._MaxNameLength = maxNameLength[0];
      e._MaxClassNameLength = maxClassNameLength[0];
      e._Values = values[0];
      e._MaxValueNameLength = maxValueNameLength[0];
      e._MaxValueDataSize = maxValueDataSize[0];
      e._VirtualizationCandidate = virtualizationCandidate[0];
      e._VirtualizationEnabled = virtualizationEnabled[0];
      e._VirtualTarget = virtualTarget[0];
      e._VirtualStore = virtualStore[0];
      e._VirtualSource = virtualSource[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterEnumerateKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterEnumerateKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      // The write-back list covers the same eighteen slots as the read list above; index and
      // validFields are absent because they are not arrays.
      status[0] = e._Status;
      lastWriteTime[0] = e._LastWriteTime;
      name[0] = e._Name;
      className[0] = e._ClassName;
      subKeys[0] = e._SubKeys;
      maxNameLength[0] = e._MaxNameLength;
      maxClassNameLength[0] = e._MaxClassNameLength;
      values[0] = e._Values;
      maxValueNameLength[0] = e._MaxValueNameLength;
      maxValueDataSize[0] = e._MaxValueDataSize;
      virtualizationCandidate[0] = e._VirtualizationCandidate;
      virtualizationEnabled[0] = e._VirtualizationEnabled;
      virtualTarget[0] = e._VirtualTarget;
      virtualStore[0] = e._VirtualStore;
      virtualSource[0] = e._VirtualSource;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Delivers one value of the key for the position given by index. The data travels in three
  /// forms, integerValue, stringValue and a binary buffer, with valueType copied alongside them.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry value's information is retrieved during key value enumeration.")]
  public event OnAfterEnumerateValueHandler OnAfterEnumerateValue;
  /// <summary>
  /// binaryValue and maxBinaryValueSize go in by value and are never returned; only binaryValueSize
  /// is a slot. A handler can therefore change the reported size but not the buffer pointer or its
  /// capacity.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterEnumerateValue(IntPtr keyContext, int[] status, int index, int validFields, string[] valueName, int[] valueType, long[] integerValue, string[] stringValue, IntPtr binaryValue, int maxBinaryValueSize, int[] binaryValueSize, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterEnumerateValue != null) {
      CbregistryAfterEnumerateValueEventArgs e = new CbregistryAfterEnumerateValueEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._Index = index;
      e._ValidFields = validFields;
      e._ValueName = valueName[0];
      e._ValueType = valueType[0];
      e._IntegerValue = integerValue[0];
      e._StringValue = stringValue[0];
      // The pointer is stored as is; this method neither reads nor frees the memory behind it.
      e._BinaryValue = binaryValue;
      e._MaxBinaryValueSize = maxBinaryValueSize;
      e._BinaryValueSize = binaryValueSize[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterEnumerateValue(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterEnumerateValue event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      // valueName is a slot here, so a handler may replace the name returned during enumeration.
      // FireAfterQueryValue passes the name by value instead.
      valueName[0] = e._ValueName;
      valueType[0] = e._ValueType;
      integerValue[0] = e._IntegerValue;
      stringValue[0] = e._StringValue;
      binaryValueSize[0] = e._BinaryValueSize;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Same slots, order and copy-back as FireAfterCreateKey: status, keyHandle, keyHandleContext,
  /// grantedAccess, stopFiltering and resultCode.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry key is opened.")]
  public event OnAfterOpenKeyHandler OnAfterOpenKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterOpenKey(IntPtr keyContext, int[] status, long[] keyHandle, IntPtr[] keyHandleContext, int[] grantedAccess, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterOpenKey != null) {
      CbregistryAfterOpenKeyEventArgs e = new CbregistryAfterOpenKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._KeyHandle = keyHandle[0];
      e._KeyHandleContext = keyHandleContext[0];
      e._GrantedAccess = grantedAccess[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterOpenKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterOpenKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      keyHandle[0] = e._KeyHandle;
      keyHandleContext[0] = e._KeyHandleContext;
      grantedAccess[0] = e._GrantedAccess;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Same eighteen slots and copy-back as FireAfterEnumerateKey. The only input it lacks is index.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry key's information is retrieved.")]
  public event OnAfterQueryKeyHandler OnAfterQueryKey;
  /// <summary>
  /// validFields is placed in the args but not returned, so it stays whatever the caller passed.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterQueryKey(IntPtr keyContext, int[] status, int validFields, DateTime[] lastWriteTime, string[] name, string[] className, int[] subKeys, int[] maxNameLength, int[] maxClassNameLength, int[] values, int[] maxValueNameLength, int[] maxValueDataSize, bool[] virtualizationCandidate, bool[] virtualizationEnabled, bool[] virtualTarget, bool[] virtualStore, bool[] virtualSource, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterQueryKey != null) {
      CbregistryAfterQueryKeyEventArgs e = new CbregistryAfterQueryKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._ValidFields = validFields;
      e._LastWriteTime = lastWriteTime[0];
      e._Name = name[0];
      e._ClassName = className[0];
      e._SubKeys = subKeys[0];
      e._MaxNameLength = maxNameLength[0];
      e._MaxClassNameLength = maxClassNameLength[0];
      e._Values = values[0];
      e._MaxValueNameLength = maxValueNameLength[0];
      e._MaxValueDataSize = maxValueDataSize[0];
      e._VirtualizationCandidate = virtualizationCandidate[0];
      e._VirtualizationEnabled = virtualizationEnabled[0];
      e._VirtualTarget = virtualTarget[0];
      e._VirtualStore = virtualStore[0];
      e._VirtualSource = virtualSource[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterQueryKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterQueryKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      lastWriteTime[0] = e._LastWriteTime;
      name[0] = e._Name;
      className[0] = e._ClassName;
      subKeys[0] = e._SubKeys;
      maxNameLength[0] = e._MaxNameLength;
      maxClassNameLength[0] = e._MaxClassNameLength;
      values[0] = e._Values;
      maxValueNameLength[0] = e._MaxValueNameLength;
      maxValueDataSize[0] = e._MaxValueDataSize;
      virtualizationCandidate[0] = e._VirtualizationCandidate;
      virtualizationEnabled[0] = e._VirtualizationEnabled;
      virtualTarget[0] = e._VirtualTarget;
      virtualStore[0] = e._VirtualStore;
      virtualSource[0] = e._VirtualSource;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// valueName is a plain string here. It is set on the args but not copied back, so a handler
  /// change to it never reaches the caller.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry value's information is retrieved.")]
  public event OnAfterQueryValueHandler OnAfterQueryValue;
  /// <summary>
  /// Otherwise the slots match FireAfterEnumerateValue: valueType, integerValue, stringValue and
  /// binaryValueSize are returned, while binaryValue and maxBinaryValueSize are not.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterQueryValue(IntPtr keyContext, int[] status, string valueName, int validFields, int[] valueType, long[] integerValue, string[] stringValue, IntPtr binaryValue, int maxBinaryValueSize, int[] binaryValueSize, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterQueryValue != null) {
      CbregistryAfterQueryValueEventArgs e = new CbregistryAfterQueryValueEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._ValueName = valueName;
      e._ValidFields = validFields;
      e._ValueType = valueType[0];
      e._IntegerValue = integerValue[0];
      e._StringValue = stringValue[0];
      e._BinaryValue = binaryValue;
      e._MaxBinaryValueSize = maxBinaryValueSize;
      e._BinaryValueSize = binaryValueSize[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterQueryValue(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterQueryValue event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      valueType[0] = e._ValueType;
      integerValue[0] = e._IntegerValue;
      stringValue[0] = e._StringValue;
      binaryValueSize[0] = e._BinaryValueSize;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Only status, processed, stopFiltering and resultCode come back. No name is passed, unlike
  /// FireBeforeRenameKey, which carries newName.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry key is renamed.")]
  public event OnAfterRenameKeyHandler OnAfterRenameKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterRenameKey(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterRenameKey != null) {
      CbregistryAfterRenameKeyEventArgs e = new CbregistryAfterRenameKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterRenameKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterRenameKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Same four slots as FireAfterSetValue. No timestamp reaches the handlers here, although
  /// FireBeforeSetKey passes lastWriteTime.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry key's information is updated.")]
  public event OnAfterSetKeyHandler OnAfterSetKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterSetKey(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterSetKey != null) {
      CbregistryAfterSetKeyEventArgs e = new CbregistryAfterSetKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterSetKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterSetKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Same four slots again. None of the value data given to FireBeforeSetValue is repeated here.
  /// </summary>
  [System.ComponentModel.Description("Fires after a registry value is set or updated.")]
  public event OnAfterSetValueHandler OnAfterSetValue;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireAfterSetValue(IntPtr keyContext, int[] status, bool[] processed, bool[] stopFiltering, int[] resultCode) {
    if (OnAfterSetValue != null) {
      CbregistryAfterSetValueEventArgs e = new CbregistryAfterSetValueEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Status = status[0];
      e._Processed = processed[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnAfterSetValue(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the AfterSetValue event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      status[0] = e._Status;
      processed[0] = e._Processed;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Like FireBeforeCreateKey and FireBeforeOpenKey, this event has no processed or fireAfterEvent
  /// slot; only stopFiltering and resultCode are returned.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry key is closed.")]
  public event OnBeforeCloseKeyHandler OnBeforeCloseKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeCloseKey(IntPtr keyContext, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeCloseKey != null) {
      CbregistryBeforeCloseKeyEventArgs e = new CbregistryBeforeCloseKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeCloseKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeCloseKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Here, as in FireBeforeOpenKey, keyContext is a slot rather than an input. The IntPtr a handler
  /// leaves in the args is written to keyContext[0].
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry key is created.")]
  public event OnBeforeCreateKeyHandler OnBeforeCreateKey;
  /// <summary>
  /// fullName and desiredAccess are inputs only. grantedAccess is a long slot here, whereas
  /// FireBeforeOpenKey uses an int slot.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeCreateKey(string fullName, int desiredAccess, long[] keyHandle, IntPtr[] keyHandleContext, long[] grantedAccess, IntPtr[] keyContext, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeCreateKey != null) {
      CbregistryBeforeCreateKeyEventArgs e = new CbregistryBeforeCreateKeyEventArgs();
      e.Charset = obj._8K();
      e._FullName = fullName;
      e._DesiredAccess = desiredAccess;
      e._KeyHandle = keyHandle[0];
      e._KeyHandleContext = keyHandleContext[0];
      e._GrantedAccess = grantedAccess[0];
      // The caller's keyContext[0] is the starting value, so a handler sees any context already
      // placed there before it decides whether to replace it.
      e._KeyContext = keyContext[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeCreateKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeCreateKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      keyHandle[0] = e._KeyHandle;
      keyHandleContext[0] = e._KeyHandleContext;
      grantedAccess[0] = e._GrantedAccess;
      keyContext[0] = e._KeyContext;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Adds processed and fireAfterEvent to stopFiltering and resultCode. These four slots recur in
  /// every later Before method except FireBeforeOpenKey.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry key is deleted.")]
  public event OnBeforeDeleteKeyHandler OnBeforeDeleteKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeDeleteKey(IntPtr keyContext, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeDeleteKey != null) {
      CbregistryBeforeDeleteKeyEventArgs e = new CbregistryBeforeDeleteKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeDeleteKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeDeleteKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// valueName is an input only; the four flag and result slots match FireBeforeDeleteKey.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry value is deleted.")]
  public event OnBeforeDeleteValueHandler OnBeforeDeleteValue;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeDeleteValue(IntPtr keyContext, string valueName, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeDeleteValue != null) {
      CbregistryBeforeDeleteValueEventArgs e = new CbregistryBeforeDeleteValueEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._ValueName = valueName;
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeDeleteValue(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeDeleteValue event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Passes requestedFields where the After version passes validFields, and has no status slot. All
  /// fourteen data slots and the four flag slots are read in and written back.
  /// </summary>
  [System.ComponentModel.Description("Fires before a subkey's information is retrieved during key enumeration.")]
  public event OnBeforeEnumerateKeyHandler OnBeforeEnumerateKey;
  /// <summary>
  /// Example: if the caller passes subKeys = {0} and a handler sets the args' _SubKeys to 3,
  /// subKeys[0] is 3 on return. The same rule holds for each of the eighteen slots.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeEnumerateKey(IntPtr keyContext, int index, int requestedFields, DateTime[] lastWriteTime, string[] name, string[] className, int[] subKeys, int[] maxNameLength, int[] maxClassNameLength, int[] values, int[] maxValueNameLength, int[] maxValueDataSize, bool[] virtualizationCandidate, bool[] virtualizationEnabled, bool[] virtualTarget, bool[] virtualStore, bool[] virtualSource, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeEnumerateKey != null) {
      CbregistryBeforeEnumerateKeyEventArgs e = new CbregistryBeforeEnumerateKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Index = index;
      e._RequestedFields = requestedFields;
      e._LastWriteTime = lastWriteTime[0];
      e._Name = name[0];
      e._ClassName = className[0];
      e._SubKeys = subKeys[0];
      e._MaxNameLength = maxNameLength[0];
      e._MaxClassNameLength = maxClassNameLength[0];
      e._Values = values[0];
      e._MaxValueNameLength = maxValueNameLength[0];
      e._MaxValueDataSize = maxValueDataSize[0];
      e._VirtualizationCandidate = virtualizationCandidate[0];
      e._VirtualizationEnabled = virtualizationEnabled[0];
      e._VirtualTarget = virtualTarget[0];
      e._VirtualStore = virtualStore[0];
      e._VirtualSource = virtualSource[0];
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeEnumerateKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeEnumerateKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      lastWriteTime[0] = e._LastWriteTime;
      name[0] = e._Name;
      className[0] = e._ClassName;
      subKeys[0] = e._SubKeys;
      maxNameLength[0] = e._MaxNameLength;
      maxClassNameLength[0] = e._MaxClassNameLength;
      values[0] = e._Values;
      maxValueNameLength[0] = e._MaxValueNameLength;
      maxValueDataSize[0] = e._MaxValueDataSize;
      virtualizationCandidate[0] = e._VirtualizationCandidate;
      virtualizationEnabled[0] = e._VirtualizationEnabled;
      virtualTarget[0] = e._VirtualTarget;
      virtualStore[0] = e._VirtualStore;
      virtualSource[0] = e._VirtualSource;
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Takes index and requestedFields by value. valueName, valueType, integerValue, stringValue and
  /// binaryValueSize are slots alongside the four flag slots, while the buffer pointer and its
  /// capacity are inputs only.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry value's information is retrieved during key value enumeration.")]
  public event OnBeforeEnumerateValueHandler OnBeforeEnumerateValue;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeEnumerateValue(IntPtr keyContext, int index, int requestedFields, string[] valueName, int[] valueType, long[] integerValue, string[] stringValue, IntPtr binaryValue, int maxBinaryValueSize, int[] binaryValueSize, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeEnumerateValue != null) {
      CbregistryBeforeEnumerateValueEventArgs e = new CbregistryBeforeEnumerateValueEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._Index = index;
      e._RequestedFields = requestedFields;
      e._ValueName = valueName[0];
      e._ValueType = valueType[0];
      e._IntegerValue = integerValue[0];
      e._StringValue = stringValue[0];
      e._BinaryValue = binaryValue;
      e._MaxBinaryValueSize = maxBinaryValueSize;
      e._BinaryValueSize = binaryValueSize[0];
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeEnumerateValue(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeEnumerateValue event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      valueName[0] = e._ValueName;
      valueType[0] = e._ValueType;
      integerValue[0] = e._IntegerValue;
      stringValue[0] = e._StringValue;
      binaryValueSize[0] = e._BinaryValueSize;
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Mirrors FireBeforeCreateKey, including keyContext as a slot, except that grantedAccess is an
  /// int slot.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry key is opened.")]
  public event OnBeforeOpenKeyHandler OnBeforeOpenKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeOpenKey(string fullName, int desiredAccess, long[] keyHandle, IntPtr[] keyHandleContext, int[] grantedAccess, IntPtr[] keyContext, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeOpenKey != null) {
      CbregistryBeforeOpenKeyEventArgs e = new CbregistryBeforeOpenKeyEventArgs();
      e.Charset = obj._8K();
      e._FullName = fullName;
      e._DesiredAccess = desiredAccess;
      e._KeyHandle = keyHandle[0];
      e._KeyHandleContext = keyHandleContext[0];
      e._GrantedAccess = grantedAccess[0];
      e._KeyContext = keyContext[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeOpenKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeOpenKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      keyHandle[0] = e._KeyHandle;
      keyHandleContext[0] = e._KeyHandleContext;
      grantedAccess[0] = e._GrantedAccess;
      keyContext[0] = e._KeyContext;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Same data and flag slots as FireBeforeEnumerateKey, without index.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry key's information is retrieved.")]
  public event OnBeforeQueryKeyHandler OnBeforeQueryKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeQueryKey(IntPtr keyContext, int requestedFields, DateTime[] lastWriteTime, string[] name, string[] className, int[] subKeys, int[] maxNameLength, int[] maxClassNameLength, int[] values, int[] maxValueNameLength, int[] maxValueDataSize, bool[] virtualizationCandidate, bool[] virtualizationEnabled, bool[] virtualTarget, bool[] virtualStore, bool[] virtualSource, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeQueryKey != null) {
      CbregistryBeforeQueryKeyEventArgs e = new CbregistryBeforeQueryKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._RequestedFields = requestedFields;
      e._LastWriteTime = lastWriteTime[0];
      e._Name = name[0];
      e._ClassName = className[0];
      e._SubKeys = subKeys[0];
      e._MaxNameLength = maxNameLength[0];
      e._MaxClassNameLength = maxClassNameLength[0];
      e._Values = values[0];
      e._MaxValueNameLength = maxValueNameLength[0];
      e._MaxValueDataSize = maxValueDataSize[0];
      e._VirtualizationCandidate = virtualizationCandidate[0];
      e._VirtualizationEnabled = virtualizationEnabled[0];
      e._VirtualTarget = virtualTarget[0];
      e._VirtualStore = virtualStore[0];
      e._VirtualSource = virtualSource[0];
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeQueryKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeQueryKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      lastWriteTime[0] = e._LastWriteTime;
      name[0] = e._Name;
      className[0] = e._ClassName;
      subKeys[0] = e._SubKeys;
      maxNameLength[0] = e._MaxNameLength;
      maxClassNameLength[0] = e._MaxClassNameLength;
      values[0] = e._Values;
      maxValueNameLength[0] = e._MaxValueNameLength;
      maxValueDataSize[0] = e._MaxValueDataSize;
      virtualizationCandidate[0] = e._VirtualizationCandidate;
      virtualizationEnabled[0] = e._VirtualizationEnabled;
      virtualTarget[0] = e._VirtualTarget;
      virtualStore[0] = e._VirtualStore;
      virtualSource[0] = e._VirtualSource;
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// valueName is an input here, not a slot. The value fields and binaryValueSize are returned as
  /// in FireBeforeEnumerateValue.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry value's information is retrieved.")]
  public event OnBeforeQueryValueHandler OnBeforeQueryValue;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeQueryValue(IntPtr keyContext, string valueName, int requestedFields, int[] valueType, long[] integerValue, string[] stringValue, IntPtr binaryValue, int maxBinaryValueSize, int[] binaryValueSize, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeQueryValue != null) {
      CbregistryBeforeQueryValueEventArgs e = new CbregistryBeforeQueryValueEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._ValueName = valueName;
      e._RequestedFields = requestedFields;
      e._ValueType = valueType[0];
      e._IntegerValue = integerValue[0];
      e._StringValue = stringValue[0];
      e._BinaryValue = binaryValue;
      e._MaxBinaryValueSize = maxBinaryValueSize;
      e._BinaryValueSize = binaryValueSize[0];
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeQueryValue(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeQueryValue event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      valueType[0] = e._ValueType;
      integerValue[0] = e._IntegerValue;
      stringValue[0] = e._StringValue;
      binaryValueSize[0] = e._BinaryValueSize;
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// newName is an input only, so handlers cannot change it through the args; only the four flag
  /// and result slots return.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry key is renamed.")]
  public event OnBeforeRenameKeyHandler OnBeforeRenameKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeRenameKey(IntPtr keyContext, string newName, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeRenameKey != null) {
      CbregistryBeforeRenameKeyEventArgs e = new CbregistryBeforeRenameKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._NewName = newName;
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeRenameKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeRenameKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// lastWriteTime is passed by value here. A handler can read the timestamp, but the method
  /// returns no changed time.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry key's information is updated.")]
  public event OnBeforeSetKeyHandler OnBeforeSetKey;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeSetKey(IntPtr keyContext, DateTime lastWriteTime, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeSetKey != null) {
      CbregistryBeforeSetKeyEventArgs e = new CbregistryBeforeSetKeyEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._LastWriteTime = lastWriteTime;
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeSetKey(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeSetKey event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Every piece of value data, the buffer size included, is an input. Only processed,
  /// fireAfterEvent, stopFiltering and resultCode return to the caller.
  /// </summary>
  [System.ComponentModel.Description("Fires before a registry value is set or updated.")]
  public event OnBeforeSetValueHandler OnBeforeSetValue;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireBeforeSetValue(IntPtr keyContext, string valueName, int valueType, long integerValue, string stringValue, IntPtr binaryValue, int binaryValueSize, bool[] processed, bool[] fireAfterEvent, bool[] stopFiltering, int[] resultCode) {
    if (OnBeforeSetValue != null) {
      CbregistryBeforeSetValueEventArgs e = new CbregistryBeforeSetValueEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._ValueName = valueName;
      e._ValueType = valueType;
      e._IntegerValue = integerValue;
      e._StringValue = stringValue;
      e._BinaryValue = binaryValue;
      e._BinaryValueSize = binaryValueSize;
      e._Processed = processed[0];
      e._FireAfterEvent = fireAfterEvent[0];
      e._StopFiltering = stopFiltering[0];
      e._ResultCode = resultCode[0];
      try {
        OnBeforeSetValue(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the BeforeSetValue event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      processed[0] = e._Processed;
      fireAfterEvent[0] = e._FireAfterEvent;
      stopFiltering[0] = e._StopFiltering;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Only resultCode is returned. The context pointer goes in by value, so handlers cannot replace
  /// it.
  /// </summary>
  [System.ComponentModel.Description("Fires when the application-defined data stored in a registry key context needs be cleaned up.")]
  public event OnCleanupKeyContextHandler OnCleanupKeyContext;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireCleanupKeyContext(IntPtr keyContext, int[] resultCode) {
    if (OnCleanupKeyContext != null) {
      CbregistryCleanupKeyContextEventArgs e = new CbregistryCleanupKeyContextEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._ResultCode = resultCode[0];
      try {
        OnCleanupKeyContext(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the CleanupKeyContext event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// keyHandle, keyHandleContext and error are inputs; processed and resultCode are the only slots.
  /// </summary>
  [System.ComponentModel.Description("Fires when an application-provided registry key handle should be closed.")]
  public event OnCloseKeyHandleHandler OnCloseKeyHandle;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireCloseKeyHandle(IntPtr keyContext, long keyHandle, IntPtr keyHandleContext, int error, bool[] processed, int[] resultCode) {
    if (OnCloseKeyHandle != null) {
      CbregistryCloseKeyHandleEventArgs e = new CbregistryCloseKeyHandleEventArgs();
      e.Charset = obj._8K();
      e._KeyContext = keyContext;
      e._KeyHandle = keyHandle;
      e._KeyHandleContext = keyHandleContext;
      e._Error = error;
      e._Processed = processed[0];
      e._ResultCode = resultCode[0];
      try {
        OnCloseKeyHandle(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the CloseKeyHandle event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      processed[0] = e._Processed;
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// Raised both by FireError and by ReportEventError, each of which builds its own args.
  /// </summary>
  [System.ComponentModel.Description("Fires if an unhandled error occurs during an event.")]
  public event OnErrorHandler OnError;
  /// <summary>
  /// Has no slots and returns nothing to its caller.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      CbregistryErrorEventArgs e = new CbregistryErrorEventArgs();
      e.Charset = obj._8K();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        OnError(this, e);
      } catch(Exception _e) {
    		// A throw from an OnError handler goes to obj._ae without ReportEventError, because
    		// reporting it would run the same OnError handlers a second time.
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the Error event handler: " + _e.Message);
        obj._ae(_ce);
      }
    }
  }

  /// <summary>
  /// Only resultCode is a slot.
  /// </summary>
  [System.ComponentModel.Description("Fires just after a new worker thread is created.")]
  public event OnWorkerThreadCreationHandler OnWorkerThreadCreation;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireWorkerThreadCreation(int[] resultCode) {
    if (OnWorkerThreadCreation != null) {
      CbregistryWorkerThreadCreationEventArgs e = new CbregistryWorkerThreadCreationEventArgs();
      e.Charset = obj._8K();
      e._ResultCode = resultCode[0];
      try {
        OnWorkerThreadCreation(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the WorkerThreadCreation event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
      resultCode[0] = e._ResultCode;
    }
  }

  /// <summary>
  /// No parameters and no slots, so nothing is copied back. A handler exception is still reported
  /// and passed to obj.
  /// </summary>
  [System.ComponentModel.Description("Fires just before a worker thread is terminated.")]
  public event OnWorkerThreadTerminationHandler OnWorkerThreadTermination;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireWorkerThreadTermination() {
    if (OnWorkerThreadTermination != null) {
      CbregistryWorkerThreadTerminationEventArgs e = new CbregistryWorkerThreadTerminationEventArgs();
      e.Charset = obj._8K();
      try {
        OnWorkerThreadTermination(this, e);
      } catch(Exception _e) {
    		cbf200__P._ci _ce = new cbf200__P._ci(_e, -1, "An unhandled error occurred in the WorkerThreadTermination event handler: " + _e.Message);
        ReportEventError(_ce);
        obj._ae(_ce);
      }
    }
  }

  #endregion
  #region Event Delegates

  /// <summary>
  /// Each handler type takes the component as sender and the args class for its event. The args
  /// object reaches handlers by reference, so the changes a handler makes to it are what the Fire
  /// method copies back.
  /// </summary>
  public delegate void OnAfterCloseKeyHandler(object sender, CbregistryAfterCloseKeyEventArgs e);
  public delegate void OnAfterCreateKeyHandler(object sender, CbregistryAfterCreateKeyEventArgs e);
  public delegate void OnAfterDeleteKeyHandler(object sender, CbregistryAfterDeleteKeyEventArgs e);
  public delegate void OnAfterDeleteValueHandler(object sender, CbregistryAfterDeleteValueEventArgs e);
  public delegate void OnAfterEnumerateKeyHandler(object sender, CbregistryAfterEnumerateKeyEventArgs e);
  public delegate void OnAfterEnumerateValueHandler(object sender, CbregistryAfterEnumerateValueEventArgs e);
  public delegate void OnAfterOpenKeyHandler(object sender, CbregistryAfterOpenKeyEventArgs e);
  public delegate void OnAfterQueryKeyHandler(object sender, CbregistryAfterQueryKeyEventArgs e);
  public delegate void OnAfterQueryValueHandler(object sender, CbregistryAfterQueryValueEventArgs e);
  public delegate void OnAfterRenameKeyHandler(object sender, CbregistryAfterRenameKeyEventArgs e);
  public delegate void OnAfterSetKeyHandler(object sender, CbregistryAfterSetKeyEventArgs e);
  public delegate void OnAfterSetValueHandler(object sender, CbregistryAfterSetValueEventArgs e);
  public delegate void OnBeforeCloseKeyHandler(object sender, CbregistryBeforeCloseKeyEventArgs e);
  public delegate void OnBeforeCreateKeyHandler(object sender, CbregistryBeforeCreateKeyEventArgs e);
  public delegate void OnBeforeDeleteKeyHandler(object sender, CbregistryBeforeDeleteKeyEventArgs e);
  public delegate void OnBeforeDeleteValueHandler(object sender, CbregistryBeforeDeleteValueEventArgs e);
  public delegate void OnBeforeEnumerateKeyHandler(object sender, CbregistryBeforeEnumerateKeyEventArgs e);
  public delegate void OnBeforeEnumerateValueHandler(object sender, CbregistryBeforeEnumerateValueEventArgs e);
  public delegate void OnBeforeOpenKeyHandler(object sender, CbregistryBeforeOpenKeyEventArgs e);
  public delegate void OnBeforeQueryKeyHandler(object sender, CbregistryBeforeQueryKeyEventArgs e);
  public delegate void OnBeforeQueryValueHandler(object sender, CbregistryBeforeQueryValueEventArgs e);
  public delegate void OnBeforeRenameKeyHandler(object sender, CbregistryBeforeRenameKeyEventArgs e);
  public delegate void OnBeforeSetKeyHandler(object sender, CbregistryBeforeSetKeyEventArgs e);
  public delegate void OnBeforeSetValueHandler(object sender, CbregistryBeforeSetValueEventArgs e);
  public delegate void OnCleanupKeyContextHandler(object sender, CbregistryCleanupKeyContextEventArgs e);
  public delegate void OnCloseKeyHandleHandler(object sender, CbregistryCloseKeyHandleEventArgs e);
  public delegate void OnErrorHandler(object sender, CbregistryErrorEventArgs e);
  public delegate void OnWorkerThreadCreationHandler(object sender, CbregistryWorkerThreadCreationEventArgs e);
  public delegate void OnWorkerThreadTerminationHandler(object sender, CbregistryWorkerThreadTerminationEventArgs e);

  #endregion

  #region Event Generators

  /// <summary>
  /// Unlike the Fire methods, it sets no Charset and has no try/catch. An exception from an OnError
  /// handler therefore leaves this method and then the calling Fire method's catch block, which
  /// skips obj._ae and the copy-back there.
  /// </summary>
  private void ReportEventError(cbf200__P._ci ce){
    if (OnError != null) {
      CbregistryErrorEventArgs e = new CbregistryErrorEventArgs();
      e._ErrorCode = ce._cg();
      e._Description = ce._YB();
      // Handlers run in subscription order, and a throw stops the remaining ones.
      OnError(this, e);
    }
  }

  #endregion

  #region Public Properties

  /// <summary>
  /// Read-only, with no setter. The state comes from obj on each read.
  /// </summary>
  [System.ComponentModel.Category("CBRegistry")]
  [System.ComponentModel.Description("Whether the component is active and processing requests.")]
  [System.ComponentModel.DefaultValue(false)]
  public bool Active {
    get {
      try {
        return obj._9k();
      }catch(cbf200__P._ci _e){
        // Only cbf200__P._ci is caught and wrapped; any other exception from obj leaves this
        // getter as is. Every later property and method follows the same rule.
        throw new CBFSFilterCbregistryException(_e);
      }
    }
  }

  /// <summary>
  /// The setter forwards the value to the same call the constructor makes with 0. No range check is
  /// made here.
  /// </summary>
  [System.ComponentModel.Category("CBRegistry")]
  [System.ComponentModel.Description("The altitude the component's system driver should use.")]
  [System.ComponentModel.DefaultValue(0)]
  public int Altitude {
    get {
      try {
        return obj._Xc();
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
    set {
      try {
        obj._De(value);
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
  }

  /// <summary>
  /// Each read builds a new RegDefaultRuleList around what obj._NP() returns, so two reads give two
  /// distinct wrapper objects. FilterRules and PassthroughRules behave the same way.
  /// </summary>
  [System.ComponentModel.Category("CBRegistry")]
  [System.ComponentModel.Description("Collection of default rules.")]
  public RegDefaultRuleList DefaultRules {
    get {
      try {
        return new RegDefaultRuleList(obj._NP(), true);
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
  }

  [System.ComponentModel.Category("CBRegistry")]
  [System.ComponentModel.Description("Collection of filter rules.")]
  public RegFilterRuleList FilterRules {
    get {
      try {
        return new RegFilterRuleList(obj._zE(), true);
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
  }

  [System.ComponentModel.Category("CBRegistry")]
  [System.ComponentModel.Description("Collection of passthrough rules.")]
  public RegPassthroughRuleList PassthroughRules {
    get {
      try {
        return new RegPassthroughRuleList(obj._ti(), true);
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
  }

  /// <summary>
  /// Stored in obj; the constructor starts it at false through the same call.
  /// </summary>
  [System.ComponentModel.Category("CBRegistry")]
  [System.ComponentModel.Description("Whether events should be fired on a single worker thread, or many.")]
  [System.ComponentModel.DefaultValue(false)]
  public bool SerializeEvents {
    get {
      try {
        return obj._3j();
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
    set {
      try {
        obj._oE(value);
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
  }

  /// <summary>
  /// A 64-bit value kept by obj and not interpreted anywhere in this class. The constructor sets it
  /// to 0.
  /// </summary>
  [System.ComponentModel.Category("CBRegistry")]
  [System.ComponentModel.Description("Stores application-defined data specific to this instance of the component.")]
  [System.ComponentModel.DefaultValue(0L)]
  public long Tag {
    get {
      try {
        return obj._xK();
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
    set {
      try {
        obj._vG(value);
      }catch(cbf200__P._ci _e){
        throw new CBFSFilterCbregistryException(_e);
      }
    }
  }

  #endregion
  #region Public Methods

  /// <summary>
  /// Every public method from here on except Config follows one shape: it forwards its arguments
  /// unchanged, returns obj's result and wraps only cbf200__P._ci. No argument is checked here, so
  /// null strings reach obj as given.
  /// </summary>
  public bool AddDefaultRule(string mask, int accessFlags, string productGUID) {
    try {
      return obj._ZA(mask, accessFlags, productGUID);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// The ById and ByName variants take an includeChildren flag, while the matching Remove methods
  /// take only the id or name.
  /// </summary>
  public void AddFilteredProcessById(int processId, bool includeChildren) {
    try {
      obj._Hb(processId, includeChildren);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void AddFilteredProcessByName(string processName, bool includeChildren) {
    try {
      obj._WO(processName, includeChildren);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// Filter and passthrough rules share the mask, accessFlags and controlFlags signature; default
  /// rules take a productGUID string in place of controlFlags.
  /// </summary>
  public bool AddFilterRule(string mask, int accessFlags, long controlFlags) {
    try {
      return obj._gJ(mask, accessFlags, controlFlags);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void AddIgnoredProcessById(int processId, bool includeChildren) {
    try {
      obj._sM(processId, includeChildren);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void AddIgnoredProcessByName(string processName, bool includeChildren) {
    try {
      obj._Np(processName, includeChildren);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public bool AddPassthroughRule(string mask, int accessFlags, long controlFlags) {
    try {
      return obj._kJ(mask, accessFlags, controlFlags);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// Takes no arguments, unlike CreateDefaultRulesSnapshot, which needs a productGUID.
  /// </summary>
  public void CloseDefaultRulesSnapshot() {
    try {
      obj._pI();
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// The exact, case-sensitive string NodeID is answered by cbf200__P._Mo._Ae() before the try, so
  /// obj is not consulted and an exception from that call is not wrapped. Any other string,
  /// including a lower-case form or null, goes to obj.
  /// </summary>
  public string Config(string configurationString) {
    if (configurationString == "NodeID") return cbf200__P._Mo._Ae();
    try {
      return obj._Bb(configurationString);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void CreateDefaultRulesSnapshot(string productGUID) {
    try {
      obj._hI(productGUID);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// Takes no arguments and returns obj's boolean unchanged; DeleteAllPassthroughRules has the same
  /// shape.
  /// </summary>
  public bool DeleteAllFilterRules() {
    try {
      return obj._5O();
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public bool DeleteAllPassthroughRules() {
    try {
      return obj._vN();
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// Takes the same three arguments as AddDefaultRule, and the two Delete methods below match their
  /// Add counterparts in the same way.
  /// </summary>
  public bool DeleteDefaultRule(string mask, int accessFlags, string productGUID) {
    try {
      return obj._YO(mask, accessFlags, productGUID);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public bool DeleteFilterRule(string mask, int accessFlags, long controlFlags) {
    try {
      return obj._xm(mask, accessFlags, controlFlags);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public bool DeletePassthroughRule(string mask, int accessFlags, long controlFlags) {
    try {
      return obj._Lb(mask, accessFlags, controlFlags);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// Both driver queries take a productGUID and return obj's int or long unchanged.
  /// </summary>
  public int GetDriverStatus(string productGUID) {
    try {
      return obj._VF(productGUID);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public long GetDriverVersion(string productGUID) {
    try {
      return obj._tC(productGUID);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// The four originator getters take no arguments, so what they return depends only on obj's state
  /// at the moment of the call.
  /// </summary>
  public int GetOriginatorProcessId() {
    try {
      return obj._cH();
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public string GetOriginatorProcessName() {
    try {
      return obj._vo();
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public int GetOriginatorThreadId() {
    try {
      return obj._kj();
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public long GetOriginatorToken() {
    try {
      return obj._1n();
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// Forwards productGUID; a failure inside obj surfaces as CBFSFilterCbregistryException.
  /// </summary>
  public void Initialize(string productGUID) {
    try {
      obj._VO(productGUID);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// Install and Uninstall take four arguments in the same order, with installedPath in the place
  /// of pathToInstall.
  /// </summary>
  public bool Install(string cabFileName, string productGUID, string pathToInstall, int flags) {
    try {
      return obj._lk(cabFileName, productGUID, pathToInstall, flags);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void RemoveFilteredProcessById(int processId) {
    try {
      obj._HA(processId);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void RemoveFilteredProcessByName(string processName) {
    try {
      obj._zm(processName);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void RemoveIgnoredProcessById(int processId) {
    try {
      obj._VC(processId);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void RemoveIgnoredProcessByName(string processName) {
    try {
      obj._Sl(processName);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// The timeout is passed through as given, with no unit conversion or range check here.
  /// </summary>
  public bool ResetTimeout(int timeout) {
    try {
      return obj._wA(timeout);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// All four arguments go to obj unchanged, and its boolean result is returned.
  /// </summary>
  public bool ShutdownSystem(string shutdownPrompt, int timeout, bool forceCloseApps, bool reboot) {
    try {
      return obj._rk(shutdownPrompt, timeout, forceCloseApps, reboot);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// StartFilter passes its timeout through; StopFilter takes no arguments.
  /// </summary>
  public void StartFilter(int timeout) {
    try {
      obj._8e(timeout);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public void StopFilter() {
    try {
      obj._tA();
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  /// <summary>
  /// Returns obj's boolean for the given productGUID.
  /// </summary>
  public bool SuspendDefaultRules(string productGUID) {
    try {
      return obj._dA(productGUID);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }

  public bool Uninstall(string cabFileName, string productGUID, string installedPath, int flags) {
    try {
      return obj._Nh(cabFileName, productGUID, installedPath, flags);
    }catch(cbf200__P._ci _e){
      throw new CBFSFilterCbregistryException(_e);
    }
  }


  #endregion
  #pragma warning restore CS1591
}

}
