using System;
using System.ComponentModel;
using cbf200__P;

namespace callback.CBFSFilter
{
  /// <summary>
  /// The CBFilter component is used to filter file system requests in the kernel.
  ///
  /// <p>For each file operation that matches the configured rules, the component's corresponding event is fired
  /// in user space, and the application can inspect, modify or block the request.</p>
  /// </summary>
  public class Cbfilter : System.ComponentModel.Component, _5E
  {
		private _ph obj;

		private object syncObj;
		private object uiContext;

    /// <summary>
    /// Creates an instance of the class.
    /// </summary>
    public Cbfilter() : this("")
    {
    }

    /// <summary>
    /// The context object is stored after the string constructor has finished. The runtime license
    /// key is therefore empty for this overload.
    /// </summary>
    public Cbfilter(object context) : this("")
    {
      uiContext = context;
    }

    /// <summary>
    /// Creates an instance of the class with the supplied runtime license key.
    /// </summary>
    /// <param name="rtk">The runtime license key.</param>
    public Cbfilter(string rtk)
    {
      try {
        syncObj = new object();

        // Every later step reads or writes through obj, so the backing object is created first and
        // the lock object is handed to it.
        obj = new _ph(this, syncObj, rtk);
        // These six calls match the setters of FileFlushingBehavior, FireVolumeEvents,
        // ProcessCachedIORequests, ProcessFailedRequests, SerializeEvents and Tag. Each starts at
        // the value named in its DefaultValue attribute, so a designer that omits defaults still
        // sees the real state.
        obj._KO(0);
        obj._cP(0);
        obj._wF(false);
        obj._lD(false);
        obj._HG(false);
        obj._j(0);
      } catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    private string asyncMethodName = "";

#region Initialization

		private void MyDispose()
		{
			obj.Dispose();
		}

    ///<summary>Releases resources before component is destroyed and its memory reclaimed.</summary>
    ///<param name="disposing">Is true if  resources are being explicitly released.</param>
    protected override void Dispose(bool disposing)
    {
      // base.Dispose runs in the finally block, so the component's container bookkeeping is
      // released even when disposing obj throws.
      try {
        MyDispose();
      } finally {
				base.Dispose(disposing);
			}
    }

#endregion

    /// <summary>
    /// Runtime license key (derived automatically from the development license).
    /// </summary>
    [DefaultValue("")]
    [Category("CBFilter")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // A null key from the backing object reads as an empty string, which matches the
      // DefaultValue of "".
      get { return obj._y() ?? ""; }
      set { obj._nL(value); }
    }

    /// <summary>Information about the component. Click to visit the product web page.</summary>
    [DefaultValue("CBFS Filter 2020 - www.product.example")]
    [Description("Information about the component. Click to visit the product web page.")]
    public string About
    {
      // The getter returns a fixed build string and the setter discards its value. The setter
      // exists only so designers treat the property as read-write.
      get { return "CBFS Filter 2020 [Build 8351]"; }
      set {  }
    }

#region Events

    /// <summary>Fires after the OS marks a file or directory for deletion or removes such a mark.</summary>
    public delegate void OnAfterCanFileBeDeletedHandler(object sender, CbfilterAfterCanFileBeDeletedEventArgs e);
    /// <summary>Fires after the OS marks a file or directory for deletion or removes such a mark.</summary>
    [Description("Fires after the OS marks a file or directory for deletion or removes such a mark.")]
    public event OnAfterCanFileBeDeletedHandler OnAfterCanFileBeDeleted;
    /// <summary>Fires after the OS marks a file or directory for deletion or removes such a mark.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterCanFileBeDeleted(string fileName, bool canDelete, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      // Nothing is read from or written to the arrays when no handler is attached. The caller's
      // values then pass through unchanged.
      if (OnAfterCanFileBeDeleted != null) {
        // The same pattern is used by every Fire method in this class. Each in/out value arrives
        // as a one-element array, is copied into the event args, and is written back into element
        // 0 after the handler runs.
        CbfilterAfterCanFileBeDeletedEventArgs e = new CbfilterAfterCanFileBeDeletedEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._CanDelete = canDelete;
        // Element 0 is read without a length check. Each array must hold at least one element, or
        // an IndexOutOfRangeException is thrown before the handler runs.
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        // An exception from the handler is not rethrown to the caller. It is first raised as an
        // OnError event and then passed to the backing object.
        try {
          OnAfterCanFileBeDeleted(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterCanFileBeDeleted event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        // The copy-back runs even after the handler threw. Any fields the handler changed before
        // failing still reach the caller.
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory handle is closed.</summary>
    public delegate void OnAfterCleanupFileHandler(object sender, CbfilterAfterCleanupFileEventArgs e);
    /// <summary>Fires after a file or directory handle is closed.</summary>
    [Description("Fires after a file or directory handle is closed.")]
    public event OnAfterCleanupFileHandler OnAfterCleanupFile;
    /// <summary>Fires after a file or directory handle is closed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterCleanupFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterCleanupFile != null) {
        CbfilterAfterCleanupFileEventArgs e = new CbfilterAfterCleanupFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterCleanupFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterCleanupFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a directory enumeration operation finishes.</summary>
    public delegate void OnAfterCloseEnumerationHandler(object sender, CbfilterAfterCloseEnumerationEventArgs e);
    /// <summary>Fires after a directory enumeration operation finishes.</summary>
    [Description("Fires after a directory enumeration operation finishes.")]
    public event OnAfterCloseEnumerationHandler OnAfterCloseEnumeration;
    /// <summary>Fires after a directory enumeration operation finishes.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterCloseEnumeration(string directoryName, IntPtr enumerationContext, int[] resultCode)
    {
      if (OnAfterCloseEnumeration != null) {
        CbfilterAfterCloseEnumerationEventArgs e = new CbfilterAfterCloseEnumerationEventArgs();
        e.Charset = obj._HH();
        e._DirectoryName = directoryName;
        // EnumerationContext is passed by value here, so a handler cannot change it in the close
        // event.
        e._EnumerationContext = enumerationContext;
        e._ResultCode = resultCode[0];
        try {
          OnAfterCloseEnumeration(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterCloseEnumeration event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory is closed.</summary>
    public delegate void OnAfterCloseFileHandler(object sender, CbfilterAfterCloseFileEventArgs e);
    /// <summary>Fires after a file or directory is closed.</summary>
    [Description("Fires after a file or directory is closed.")]
    public event OnAfterCloseFileHandler OnAfterCloseFile;
    /// <summary>Fires after a file or directory is closed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterCloseFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterCloseFile != null) {
        CbfilterAfterCloseFileEventArgs e = new CbfilterAfterCloseFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterCloseFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterCloseFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory is created.</summary>
    public delegate void OnAfterCreateFileHandler(object sender, CbfilterAfterCreateFileEventArgs e);
    /// <summary>Fires after a file or directory is created.</summary>
    [Description("Fires after a file or directory is created.")]
    public event OnAfterCreateFileHandler OnAfterCreateFile;
    /// <summary>Fires after a file or directory is created.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterCreateFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterCreateFile != null) {
        CbfilterAfterCreateFileEventArgs e = new CbfilterAfterCreateFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._DesiredAccess = desiredAccess;
        e._Attributes = attributes;
        e._ShareMode = shareMode;
        e._Options = options;
        e._CreateDisposition = createDisposition;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterCreateFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterCreateFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a hard link is created.</summary>
    public delegate void OnAfterCreateHardLinkHandler(object sender, CbfilterAfterCreateHardLinkEventArgs e);
    /// <summary>Fires after a hard link is created.</summary>
    [Description("Fires after a hard link is created.")]
    public event OnAfterCreateHardLinkHandler OnAfterCreateHardLink;
    /// <summary>Fires after a hard link is created.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterCreateHardLink(string fileName, string linkName, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterCreateHardLink != null) {
        CbfilterAfterCreateHardLinkEventArgs e = new CbfilterAfterCreateHardLinkEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._LinkName = linkName;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterCreateHardLink(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterCreateHardLink event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory is deleted.</summary>
    public delegate void OnAfterDeleteFileHandler(object sender, CbfilterAfterDeleteFileEventArgs e);
    /// <summary>Fires after a file or directory is deleted.</summary>
    [Description("Fires after a file or directory is deleted.")]
    public event OnAfterDeleteFileHandler OnAfterDeleteFile;
    /// <summary>Fires after a file or directory is deleted.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterDeleteFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterDeleteFile != null) {
        CbfilterAfterDeleteFileEventArgs e = new CbfilterAfterDeleteFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterDeleteFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterDeleteFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a directory entry is returned during directory enumeration.</summary>
    public delegate void OnAfterEnumerateDirectoryHandler(object sender, CbfilterAfterEnumerateDirectoryEventArgs e);
    /// <summary>Fires after a directory entry is returned during directory enumeration.</summary>
    [Description("Fires after a directory entry is returned during directory enumeration.")]
    public event OnAfterEnumerateDirectoryHandler OnAfterEnumerateDirectory;
    /// <summary>Fires after a directory entry is returned during directory enumeration.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterEnumerateDirectory(string directoryName, string fileName, DateTime[] creationTime, DateTime[] lastAccessTime, DateTime[] lastWriteTime, DateTime[] changeTime, long[] size, long[] allocationSize, long[] fileId, int[] attributes, int[] status, IntPtr[] directoryContext, IntPtr[] handleContext, IntPtr[] enumerationContext, bool[] processRequest, int[] resultCode)
    {
      if (OnAfterEnumerateDirectory != null) {
        CbfilterAfterEnumerateDirectoryEventArgs e = new CbfilterAfterEnumerateDirectoryEventArgs();
        e.Charset = obj._HH();
        e._DirectoryName = directoryName;
        e._FileName = fileName;
        e._CreationTime = creationTime[0];
        e._LastAccessTime = lastAccessTime[0];
        e._LastWriteTime = lastWriteTime[0];
        e._ChangeTime = changeTime[0];
        e._Size = size[0];
        e._AllocationSize = allocationSize[0];
        e._FileId = fileId[0];
        e._Attributes = attributes[0];
        e._Status = status[0];
        e._DirectoryContext = directoryContext[0];
        e._HandleContext = handleContext[0];
        e._EnumerationContext = enumerationContext[0];
        // ProcessRequest is copied back like the other outputs, so a handler can change whether
        // the entry is processed by setting it.
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterEnumerateDirectory(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterEnumerateDirectory event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        creationTime[0] = e._CreationTime;
        lastAccessTime[0] = e._LastAccessTime;
        lastWriteTime[0] = e._LastWriteTime;
        changeTime[0] = e._ChangeTime;
        size[0] = e._Size;
        allocationSize[0] = e._AllocationSize;
        fileId[0] = e._FileId;
        attributes[0] = e._Attributes;
        status[0] = e._Status;
        directoryContext[0] = e._DirectoryContext;
        handleContext[0] = e._HandleContext;
        enumerationContext[0] = e._EnumerationContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after the filter attaches to a newly-mounted filesystem volume.</summary>
    public delegate void OnAfterFilterAttachToVolumeHandler(object sender, CbfilterAfterFilterAttachToVolumeEventArgs e);
    /// <summary>Fires after the filter attaches to a newly-mounted filesystem volume.</summary>
    [Description("Fires after the filter attaches to a newly-mounted filesystem volume.")]
    public event OnAfterFilterAttachToVolumeHandler OnAfterFilterAttachToVolume;
    /// <summary>Fires after the filter attaches to a newly-mounted filesystem volume.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterFilterAttachToVolume(string volumeName, int[] resultCode)
    {
      if (OnAfterFilterAttachToVolume != null) {
        CbfilterAfterFilterAttachToVolumeEventArgs e = new CbfilterAfterFilterAttachToVolumeEventArgs();
        e.Charset = obj._HH();
        e._VolumeName = volumeName;
        e._ResultCode = resultCode[0];
        try {
          OnAfterFilterAttachToVolume(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterFilterAttachToVolume event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after the filter detaches from a filesystem volume.</summary>
    public delegate void OnAfterFilterDetachFromVolumeHandler(object sender, CbfilterAfterFilterDetachFromVolumeEventArgs e);
    /// <summary>Fires after the filter detaches from a filesystem volume.</summary>
    [Description("Fires after the filter detaches from a filesystem volume.")]
    public event OnAfterFilterDetachFromVolumeHandler OnAfterFilterDetachFromVolume;
    /// <summary>Fires after the filter detaches from a filesystem volume.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterFilterDetachFromVolume(string volumeName, int[] resultCode)
    {
      if (OnAfterFilterDetachFromVolume != null) {
        CbfilterAfterFilterDetachFromVolumeEventArgs e = new CbfilterAfterFilterDetachFromVolumeEventArgs();
        e.Charset = obj._HH();
        e._VolumeName = volumeName;
        e._ResultCode = resultCode[0];
        try {
          OnAfterFilterDetachFromVolume(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterFilterDetachFromVolume event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after an IRP_MJ_FILE_SYSTEM_CONTROL request is processed.</summary>
    public delegate void OnAfterFsctlHandler(object sender, CbfilterAfterFsctlEventArgs e);
    /// <summary>Fires after an IRP_MJ_FILE_SYSTEM_CONTROL request is processed.</summary>
    [Description("Fires after an IRP_MJ_FILE_SYSTEM_CONTROL request is processed.")]
    public event OnAfterFsctlHandler OnAfterFsctl;
    /// <summary>Fires after an IRP_MJ_FILE_SYSTEM_CONTROL request is processed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterFsctl(string fileName, int fsControlCode, IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int[] outBufferValidBytes, int[] status, int[] resultCode)
    {
      if (OnAfterFsctl != null) {
        CbfilterAfterFsctlEventArgs e = new CbfilterAfterFsctlEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FsControlCode = fsControlCode;
        e._InBuffer = inBuffer;
        e._InBufferLength = inBufferLength;
        e._InBufferValidBytes = inBufferValidBytes;
        e._OutBuffer = outBuffer;
        e._OutBufferLength = outBufferLength;
        // Only the valid-byte count and the status are written back. The buffer pointers and their
        // lengths are inputs only, so a handler writes into the memory behind OutBuffer and
        // reports how many bytes it filled.
        e._OutBufferValidBytes = outBufferValidBytes[0];
        e._Status = status[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterFsctl(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterFsctl event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        outBufferValidBytes[0] = e._OutBufferValidBytes;
        status[0] = e._Status;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory's security attributes are retrieved.</summary>
    public delegate void OnAfterGetFileSecurityHandler(object sender, CbfilterAfterGetFileSecurityEventArgs e);
    /// <summary>Fires after a file or directory's security attributes are retrieved.</summary>
    [Description("Fires after a file or directory's security attributes are retrieved.")]
    public event OnAfterGetFileSecurityHandler OnAfterGetFileSecurity;
    /// <summary>Fires after a file or directory's security attributes are retrieved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterGetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int[] lengthNeeded, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterGetFileSecurity != null) {
        CbfilterAfterGetFileSecurityEventArgs e = new CbfilterAfterGetFileSecurityEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._SecurityInformation = securityInformation;
        e._SecurityDescriptor = securityDescriptor;
        e._Length = length;
        // LengthNeeded round-trips, so a handler can report the size a caller's security
        // descriptor buffer must have.
        e._LengthNeeded = lengthNeeded[0];
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterGetFileSecurity(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterGetFileSecurity event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        lengthNeeded[0] = e._LengthNeeded;
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file's size information is retrieved.</summary>
    public delegate void OnAfterGetFileSizesHandler(object sender, CbfilterAfterGetFileSizesEventArgs e);
    /// <summary>Fires after a file's size information is retrieved.</summary>
    [Description("Fires after a file's size information is retrieved.")]
    public event OnAfterGetFileSizesHandler OnAfterGetFileSizes;
    /// <summary>Fires after a file's size information is retrieved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterGetFileSizes(string fileName, long[] size, long[] allocationSize, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterGetFileSizes != null) {
        CbfilterAfterGetFileSizesEventArgs e = new CbfilterAfterGetFileSizesEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Size = size[0];
        e._AllocationSize = allocationSize[0];
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterGetFileSizes(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterGetFileSizes event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        size[0] = e._Size;
        allocationSize[0] = e._AllocationSize;
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after an IRP_MJ_DEVICE_CONTROL request is processed.</summary>
    public delegate void OnAfterIoctlHandler(object sender, CbfilterAfterIoctlEventArgs e);
    /// <summary>Fires after an IRP_MJ_DEVICE_CONTROL request is processed.</summary>
    [Description("Fires after an IRP_MJ_DEVICE_CONTROL request is processed.")]
    public event OnAfterIoctlHandler OnAfterIoctl;
    /// <summary>Fires after an IRP_MJ_DEVICE_CONTROL request is processed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterIoctl(string fileName, int ioControlCode, IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int[] outBufferValidBytes, int[] status, int[] resultCode)
    {
      if (OnAfterIoctl != null) {
        CbfilterAfterIoctlEventArgs e = new CbfilterAfterIoctlEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._IoControlCode = ioControlCode;
        e._InBuffer = inBuffer;
        e._InBufferLength = inBufferLength;
        e._InBufferValidBytes = inBufferValidBytes;
        e._OutBuffer = outBuffer;
        e._OutBufferLength = outBufferLength;
        e._OutBufferValidBytes = outBufferValidBytes[0];
        e._Status = status[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterIoctl(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterIoctl event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        outBufferValidBytes[0] = e._OutBufferValidBytes;
        status[0] = e._Status;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a range of bytes in a file is locked.</summary>
    public delegate void OnAfterLockHandler(object sender, CbfilterAfterLockEventArgs e);
    /// <summary>Fires after a range of bytes in a file is locked.</summary>
    [Description("Fires after a range of bytes in a file is locked.")]
    public event OnAfterLockHandler OnAfterLock;
    /// <summary>Fires after a range of bytes in a file is locked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterLock(string fileName, long offset, long length, long key, bool failImmediately, bool exclusiveLock, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterLock != null) {
        CbfilterAfterLockEventArgs e = new CbfilterAfterLockEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Offset = offset;
        e._Length = length;
        e._Key = key;
        e._FailImmediately = failImmediately;
        e._ExclusiveLock = exclusiveLock;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterLock(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterLock event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory is opened.</summary>
    public delegate void OnAfterOpenFileHandler(object sender, CbfilterAfterOpenFileEventArgs e);
    /// <summary>Fires after a file or directory is opened.</summary>
    [Description("Fires after a file or directory is opened.")]
    public event OnAfterOpenFileHandler OnAfterOpenFile;
    /// <summary>Fires after a file or directory is opened.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterOpenFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterOpenFile != null) {
        CbfilterAfterOpenFileEventArgs e = new CbfilterAfterOpenFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._DesiredAccess = desiredAccess;
        e._Attributes = attributes;
        e._ShareMode = shareMode;
        e._Options = options;
        e._CreateDisposition = createDisposition;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterOpenFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterOpenFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after information about a file or directory is retrieved.</summary>
    public delegate void OnAfterQueryFileInfoHandler(object sender, CbfilterAfterQueryFileInfoEventArgs e);
    /// <summary>Fires after information about a file or directory is retrieved.</summary>
    [Description("Fires after information about a file or directory is retrieved.")]
    public event OnAfterQueryFileInfoHandler OnAfterQueryFileInfo;
    /// <summary>Fires after information about a file or directory is retrieved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterQueryFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int[] validBytes, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterQueryFileInfo != null) {
        CbfilterAfterQueryFileInfoEventArgs e = new CbfilterAfterQueryFileInfoEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileInformationClass = fileInformationClass;
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._ValidBytes = validBytes[0];
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterQueryFileInfo(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterQueryFileInfo event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        validBytes[0] = e._ValidBytes;
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after data is read from a file.</summary>
    public delegate void OnAfterReadFileHandler(object sender, CbfilterAfterReadFileEventArgs e);
    /// <summary>Fires after data is read from a file.</summary>
    [Description("Fires after data is read from a file.")]
    public event OnAfterReadFileHandler OnAfterReadFile;
    /// <summary>Fires after data is read from a file.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterReadFile(string fileName, long position, IntPtr buffer, int bufferLength, int bytesToRead, int direction, int[] bytesRead, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterReadFile != null) {
        CbfilterAfterReadFileEventArgs e = new CbfilterAfterReadFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Position = position;
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._BytesToRead = bytesToRead;
        e._Direction = direction;
        // BytesRead starts at the caller's value and is returned as whatever the handler leaves in
        // it.
        e._BytesRead = bytesRead[0];
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterReadFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterReadFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        bytesRead[0] = e._BytesRead;
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory is renamed or moved.</summary>
    public delegate void OnAfterRenameOrMoveFileHandler(object sender, CbfilterAfterRenameOrMoveFileEventArgs e);
    /// <summary>Fires after a file or directory is renamed or moved.</summary>
    [Description("Fires after a file or directory is renamed or moved.")]
    public event OnAfterRenameOrMoveFileHandler OnAfterRenameOrMoveFile;
    /// <summary>Fires after a file or directory is renamed or moved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterRenameOrMoveFile(string fileName, string newFileName, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterRenameOrMoveFile != null) {
        CbfilterAfterRenameOrMoveFileEventArgs e = new CbfilterAfterRenameOrMoveFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._NewFileName = newFileName;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterRenameOrMoveFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterRenameOrMoveFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file's allocation size is changed.</summary>
    public delegate void OnAfterSetAllocationSizeHandler(object sender, CbfilterAfterSetAllocationSizeEventArgs e);
    /// <summary>Fires after a file's allocation size is changed.</summary>
    [Description("Fires after a file's allocation size is changed.")]
    public event OnAfterSetAllocationSizeHandler OnAfterSetAllocationSize;
    /// <summary>Fires after a file's allocation size is changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterSetAllocationSize(string fileName, long allocationSize, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterSetAllocationSize != null) {
        CbfilterAfterSetAllocationSizeEventArgs e = new CbfilterAfterSetAllocationSizeEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._AllocationSize = allocationSize;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterSetAllocationSize(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterSetAllocationSize event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory's attributes and/or times are changed.</summary>
    public delegate void OnAfterSetFileAttributesHandler(object sender, CbfilterAfterSetFileAttributesEventArgs e);
    /// <summary>Fires after a file or directory's attributes and/or times are changed.</summary>
    [Description("Fires after a file or directory's attributes and/or times are changed.")]
    public event OnAfterSetFileAttributesHandler OnAfterSetFileAttributes;
    /// <summary>Fires after a file or directory's attributes and/or times are changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterSetFileAttributes(string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, int attributes, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterSetFileAttributes != null) {
        CbfilterAfterSetFileAttributesEventArgs e = new CbfilterAfterSetFileAttributesEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._CreationTime = creationTime;
        e._LastAccessTime = lastAccessTime;
        e._LastWriteTime = lastWriteTime;
        e._ChangeTime = changeTime;
        e._Attributes = attributes;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterSetFileAttributes(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterSetFileAttributes event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after information about a file or directory is changed.</summary>
    public delegate void OnAfterSetFileInfoHandler(object sender, CbfilterAfterSetFileInfoEventArgs e);
    /// <summary>Fires after information about a file or directory is changed.</summary>
    [Description("Fires after information about a file or directory is changed.")]
    public event OnAfterSetFileInfoHandler OnAfterSetFileInfo;
    /// <summary>Fires after information about a file or directory is changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterSetFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int validBytes, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterSetFileInfo != null) {
        CbfilterAfterSetFileInfoEventArgs e = new CbfilterAfterSetFileInfoEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileInformationClass = fileInformationClass;
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._ValidBytes = validBytes;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterSetFileInfo(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterSetFileInfo event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file or directory's security attributes are changed.</summary>
    public delegate void OnAfterSetFileSecurityHandler(object sender, CbfilterAfterSetFileSecurityEventArgs e);
    /// <summary>Fires after a file or directory's security attributes are changed.</summary>
    [Description("Fires after a file or directory's security attributes are changed.")]
    public event OnAfterSetFileSecurityHandler OnAfterSetFileSecurity;
    /// <summary>Fires after a file or directory's security attributes are changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterSetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterSetFileSecurity != null) {
        CbfilterAfterSetFileSecurityEventArgs e = new CbfilterAfterSetFileSecurityEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._SecurityInformation = securityInformation;
        e._SecurityDescriptor = securityDescriptor;
        e._Length = length;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterSetFileSecurity(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterSetFileSecurity event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a file is resized.</summary>
    public delegate void OnAfterSetFileSizeHandler(object sender, CbfilterAfterSetFileSizeEventArgs e);
    /// <summary>Fires after a file is resized.</summary>
    [Description("Fires after a file is resized.")]
    public event OnAfterSetFileSizeHandler OnAfterSetFileSize;
    /// <summary>Fires after a file is resized.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterSetFileSize(string fileName, long size, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterSetFileSize != null) {
        CbfilterAfterSetFileSizeEventArgs e = new CbfilterAfterSetFileSizeEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Size = size;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterSetFileSize(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterSetFileSize event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after all locked byte ranges in a file are unlocked.</summary>
    public delegate void OnAfterUnlockAllHandler(object sender, CbfilterAfterUnlockAllEventArgs e);
    /// <summary>Fires after all locked byte ranges in a file are unlocked.</summary>
    [Description("Fires after all locked byte ranges in a file are unlocked.")]
    public event OnAfterUnlockAllHandler OnAfterUnlockAll;
    /// <summary>Fires after all locked byte ranges in a file are unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterUnlockAll(string fileName, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterUnlockAll != null) {
        CbfilterAfterUnlockAllEventArgs e = new CbfilterAfterUnlockAllEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterUnlockAll(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterUnlockAll event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after all locked byte ranges in a file, associated with a particular key, are unlocked.</summary>
    public delegate void OnAfterUnlockAllByKeyHandler(object sender, CbfilterAfterUnlockAllByKeyEventArgs e);
    /// <summary>Fires after all locked byte ranges in a file, associated with a particular key, are unlocked.</summary>
    [Description("Fires after all locked byte ranges in a file, associated with a particular key, are unlocked.")]
    public event OnAfterUnlockAllByKeyHandler OnAfterUnlockAllByKey;
    /// <summary>Fires after all locked byte ranges in a file, associated with a particular key, are unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterUnlockAllByKey(string fileName, long key, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterUnlockAllByKey != null) {
        CbfilterAfterUnlockAllByKeyEventArgs e = new CbfilterAfterUnlockAllByKeyEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Key = key;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterUnlockAllByKey(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterUnlockAllByKey event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after a particular locked byte range in a file is unlocked.</summary>
    public delegate void OnAfterUnlockSingleHandler(object sender, CbfilterAfterUnlockSingleEventArgs e);
    /// <summary>Fires after a particular locked byte range in a file is unlocked.</summary>
    [Description("Fires after a particular locked byte range in a file is unlocked.")]
    public event OnAfterUnlockSingleHandler OnAfterUnlockSingle;
    /// <summary>Fires after a particular locked byte range in a file is unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterUnlockSingle(string fileName, long offset, long length, long key, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterUnlockSingle != null) {
        CbfilterAfterUnlockSingleEventArgs e = new CbfilterAfterUnlockSingleEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Offset = offset;
        e._Length = length;
        e._Key = key;
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterUnlockSingle(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterUnlockSingle event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires after data is written to a file.</summary>
    public delegate void OnAfterWriteFileHandler(object sender, CbfilterAfterWriteFileEventArgs e);
    /// <summary>Fires after data is written to a file.</summary>
    [Description("Fires after data is written to a file.")]
    public event OnAfterWriteFileHandler OnAfterWriteFile;
    /// <summary>Fires after data is written to a file.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireAfterWriteFile(string fileName, long position, IntPtr buffer, int bufferLength, int bytesToWrite, int direction, int[] bytesWritten, int[] status, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnAfterWriteFile != null) {
        CbfilterAfterWriteFileEventArgs e = new CbfilterAfterWriteFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Position = position;
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._BytesToWrite = bytesToWrite;
        e._Direction = direction;
        e._BytesWritten = bytesWritten[0];
        e._Status = status[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnAfterWriteFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the AfterWriteFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        bytesWritten[0] = e._BytesWritten;
        status[0] = e._Status;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before the OS attempts to mark a file or directory for deletion or remove such a mark.</summary>
    public delegate void OnBeforeCanFileBeDeletedHandler(object sender, CbfilterBeforeCanFileBeDeletedEventArgs e);
    /// <summary>Fires before the OS attempts to mark a file or directory for deletion or remove such a mark.</summary>
    [Description("Fires before the OS attempts to mark a file or directory for deletion or remove such a mark.")]
    public event OnBeforeCanFileBeDeletedHandler OnBeforeCanFileBeDeleted;
    /// <summary>Fires before the OS attempts to mark a file or directory for deletion or remove such a mark.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeCanFileBeDeleted(string fileName, bool[] canDelete, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeCanFileBeDeleted != null) {
        CbfilterBeforeCanFileBeDeletedEventArgs e = new CbfilterBeforeCanFileBeDeletedEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        // CanDelete is writable in this Before event, while the After event passes it by value. A
        // decision can only be changed before the operation.
        e._CanDelete = canDelete[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeCanFileBeDeleted(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeCanFileBeDeleted event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        canDelete[0] = e._CanDelete;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory handle is closed.</summary>
    public delegate void OnBeforeCleanupFileHandler(object sender, CbfilterBeforeCleanupFileEventArgs e);
    /// <summary>Fires before a file or directory handle is closed.</summary>
    [Description("Fires before a file or directory handle is closed.")]
    public event OnBeforeCleanupFileHandler OnBeforeCleanupFile;
    /// <summary>Fires before a file or directory handle is closed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeCleanupFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnBeforeCleanupFile != null) {
        CbfilterBeforeCleanupFileEventArgs e = new CbfilterBeforeCleanupFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeCleanupFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeCleanupFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory is closed.</summary>
    public delegate void OnBeforeCloseFileHandler(object sender, CbfilterBeforeCloseFileEventArgs e);
    /// <summary>Fires before a file or directory is closed.</summary>
    [Description("Fires before a file or directory is closed.")]
    public event OnBeforeCloseFileHandler OnBeforeCloseFile;
    /// <summary>Fires before a file or directory is closed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeCloseFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnBeforeCloseFile != null) {
        CbfilterBeforeCloseFileEventArgs e = new CbfilterBeforeCloseFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeCloseFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeCloseFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory is created.</summary>
    public delegate void OnBeforeCreateFileHandler(object sender, CbfilterBeforeCreateFileEventArgs e);
    /// <summary>Fires before a file or directory is created.</summary>
    [Description("Fires before a file or directory is created.")]
    public event OnBeforeCreateFileHandler OnBeforeCreateFile;
    /// <summary>Fires before a file or directory is created.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeCreateFile(string fileName, int[] desiredAccess, int[] attributes, int[] shareMode, int[] options, int[] createDisposition, bool[] virtualFile, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeCreateFile != null) {
        CbfilterBeforeCreateFileEventArgs e = new CbfilterBeforeCreateFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._DesiredAccess = desiredAccess[0];
        e._Attributes = attributes[0];
        e._ShareMode = shareMode[0];
        e._Options = options[0];
        e._CreateDisposition = createDisposition[0];
        // VirtualFile and ProcessRequest come back to the caller, so a handler can turn this
        // create into a virtual file or skip it.
        e._VirtualFile = virtualFile[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeCreateFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeCreateFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        desiredAccess[0] = e._DesiredAccess;
        attributes[0] = e._Attributes;
        shareMode[0] = e._ShareMode;
        options[0] = e._Options;
        createDisposition[0] = e._CreateDisposition;
        virtualFile[0] = e._VirtualFile;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a hard link is created.</summary>
    public delegate void OnBeforeCreateHardLinkHandler(object sender, CbfilterBeforeCreateHardLinkEventArgs e);
    /// <summary>Fires before a hard link is created.</summary>
    [Description("Fires before a hard link is created.")]
    public event OnBeforeCreateHardLinkHandler OnBeforeCreateHardLink;
    /// <summary>Fires before a hard link is created.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeCreateHardLink(string fileName, string linkName, bool[] replaceIfExists, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeCreateHardLink != null) {
        CbfilterBeforeCreateHardLinkEventArgs e = new CbfilterBeforeCreateHardLinkEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._LinkName = linkName;
        e._ReplaceIfExists = replaceIfExists[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeCreateHardLink(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeCreateHardLink event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        replaceIfExists[0] = e._ReplaceIfExists;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory is deleted.</summary>
    public delegate void OnBeforeDeleteFileHandler(object sender, CbfilterBeforeDeleteFileEventArgs e);
    /// <summary>Fires before a file or directory is deleted.</summary>
    [Description("Fires before a file or directory is deleted.")]
    public event OnBeforeDeleteFileHandler OnBeforeDeleteFile;
    /// <summary>Fires before a file or directory is deleted.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeDeleteFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnBeforeDeleteFile != null) {
        CbfilterBeforeDeleteFileEventArgs e = new CbfilterBeforeDeleteFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeDeleteFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeDeleteFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before the filter attaches to a newly-mounted filesystem volume.</summary>
    public delegate void OnBeforeFilterAttachToVolumeHandler(object sender, CbfilterBeforeFilterAttachToVolumeEventArgs e);
    /// <summary>Fires before the filter attaches to a newly-mounted filesystem volume.</summary>
    [Description("Fires before the filter attaches to a newly-mounted filesystem volume.")]
    public event OnBeforeFilterAttachToVolumeHandler OnBeforeFilterAttachToVolume;
    /// <summary>Fires before the filter attaches to a newly-mounted filesystem volume.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeFilterAttachToVolume(string volumeName, bool[] skipVolume, int[] resultCode)
    {
      if (OnBeforeFilterAttachToVolume != null) {
        CbfilterBeforeFilterAttachToVolumeEventArgs e = new CbfilterBeforeFilterAttachToVolumeEventArgs();
        e.Charset = obj._HH();
        e._VolumeName = volumeName;
        // SkipVolume is written back, so a handler can stop the filter from attaching to this
        // volume.
        e._SkipVolume = skipVolume[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeFilterAttachToVolume(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeFilterAttachToVolume event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        skipVolume[0] = e._SkipVolume;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before an IRP_MJ_FILE_SYSTEM_CONTROL request is processed.</summary>
    public delegate void OnBeforeFsctlHandler(object sender, CbfilterBeforeFsctlEventArgs e);
    /// <summary>Fires before an IRP_MJ_FILE_SYSTEM_CONTROL request is processed.</summary>
    [Description("Fires before an IRP_MJ_FILE_SYSTEM_CONTROL request is processed.")]
    public event OnBeforeFsctlHandler OnBeforeFsctl;
    /// <summary>Fires before an IRP_MJ_FILE_SYSTEM_CONTROL request is processed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeFsctl(string fileName, int fsControlCode, IntPtr inBuffer, int inBufferLength, int[] inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int[] outBufferValidBytes, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeFsctl != null) {
        CbfilterBeforeFsctlEventArgs e = new CbfilterBeforeFsctlEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FsControlCode = fsControlCode;
        e._InBuffer = inBuffer;
        e._InBufferLength = inBufferLength;
        e._InBufferValidBytes = inBufferValidBytes[0];
        e._OutBuffer = outBuffer;
        e._OutBufferLength = outBufferLength;
        e._OutBufferValidBytes = outBufferValidBytes[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeFsctl(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeFsctl event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        inBufferValidBytes[0] = e._InBufferValidBytes;
        outBufferValidBytes[0] = e._OutBufferValidBytes;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory's security attributes are retrieved.</summary>
    public delegate void OnBeforeGetFileSecurityHandler(object sender, CbfilterBeforeGetFileSecurityEventArgs e);
    /// <summary>Fires before a file or directory's security attributes are retrieved.</summary>
    [Description("Fires before a file or directory's security attributes are retrieved.")]
    public event OnBeforeGetFileSecurityHandler OnBeforeGetFileSecurity;
    /// <summary>Fires before a file or directory's security attributes are retrieved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeGetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int[] lengthNeeded, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeGetFileSecurity != null) {
        CbfilterBeforeGetFileSecurityEventArgs e = new CbfilterBeforeGetFileSecurityEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._SecurityInformation = securityInformation;
        e._SecurityDescriptor = securityDescriptor;
        e._Length = length;
        e._LengthNeeded = lengthNeeded[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeGetFileSecurity(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeGetFileSecurity event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        lengthNeeded[0] = e._LengthNeeded;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before an IRP_MJ_DEVICE_CONTROL request is processed.</summary>
    public delegate void OnBeforeIoctlHandler(object sender, CbfilterBeforeIoctlEventArgs e);
    /// <summary>Fires before an IRP_MJ_DEVICE_CONTROL request is processed.</summary>
    [Description("Fires before an IRP_MJ_DEVICE_CONTROL request is processed.")]
    public event OnBeforeIoctlHandler OnBeforeIoctl;
    /// <summary>Fires before an IRP_MJ_DEVICE_CONTROL request is processed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeIoctl(string fileName, int ioControlCode, IntPtr inBuffer, int inBufferLength, int[] inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int[] outBufferValidBytes, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeIoctl != null) {
        CbfilterBeforeIoctlEventArgs e = new CbfilterBeforeIoctlEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._IoControlCode = ioControlCode;
        e._InBuffer = inBuffer;
        e._InBufferLength = inBufferLength;
        e._InBufferValidBytes = inBufferValidBytes[0];
        e._OutBuffer = outBuffer;
        e._OutBufferLength = outBufferLength;
        e._OutBufferValidBytes = outBufferValidBytes[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeIoctl(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeIoctl event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        inBufferValidBytes[0] = e._InBufferValidBytes;
        outBufferValidBytes[0] = e._OutBufferValidBytes;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a range of bytes in a file is locked.</summary>
    public delegate void OnBeforeLockHandler(object sender, CbfilterBeforeLockEventArgs e);
    /// <summary>Fires before a range of bytes in a file is locked.</summary>
    [Description("Fires before a range of bytes in a file is locked.")]
    public event OnBeforeLockHandler OnBeforeLock;
    /// <summary>Fires before a range of bytes in a file is locked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeLock(string fileName, long[] offset, long[] length, long key, bool[] failImmediately, bool[] exclusiveLock, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeLock != null) {
        CbfilterBeforeLockEventArgs e = new CbfilterBeforeLockEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        // Offset and length are arrays here but plain values in the After and Notify events. Only
        // the Before event can move the locked range.
        e._Offset = offset[0];
        e._Length = length[0];
        e._Key = key;
        e._FailImmediately = failImmediately[0];
        e._ExclusiveLock = exclusiveLock[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeLock(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeLock event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        offset[0] = e._Offset;
        length[0] = e._Length;
        failImmediately[0] = e._FailImmediately;
        exclusiveLock[0] = e._ExclusiveLock;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory is opened.</summary>
    public delegate void OnBeforeOpenFileHandler(object sender, CbfilterBeforeOpenFileEventArgs e);
    /// <summary>Fires before a file or directory is opened.</summary>
    [Description("Fires before a file or directory is opened.")]
    public event OnBeforeOpenFileHandler OnBeforeOpenFile;
    /// <summary>Fires before a file or directory is opened.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeOpenFile(string fileName, int[] desiredAccess, int[] attributes, int[] shareMode, int[] options, int[] createDisposition, bool[] virtualFile, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeOpenFile != null) {
        CbfilterBeforeOpenFileEventArgs e = new CbfilterBeforeOpenFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._DesiredAccess = desiredAccess[0];
        e._Attributes = attributes[0];
        e._ShareMode = shareMode[0];
        e._Options = options[0];
        e._CreateDisposition = createDisposition[0];
        e._VirtualFile = virtualFile[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeOpenFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeOpenFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        desiredAccess[0] = e._DesiredAccess;
        attributes[0] = e._Attributes;
        shareMode[0] = e._ShareMode;
        options[0] = e._Options;
        createDisposition[0] = e._CreateDisposition;
        virtualFile[0] = e._VirtualFile;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before information about a file or directory is retrieved.</summary>
    public delegate void OnBeforeQueryFileInfoHandler(object sender, CbfilterBeforeQueryFileInfoEventArgs e);
    /// <summary>Fires before information about a file or directory is retrieved.</summary>
    [Description("Fires before information about a file or directory is retrieved.")]
    public event OnBeforeQueryFileInfoHandler OnBeforeQueryFileInfo;
    /// <summary>Fires before information about a file or directory is retrieved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeQueryFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int[] validBytes, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeQueryFileInfo != null) {
        CbfilterBeforeQueryFileInfoEventArgs e = new CbfilterBeforeQueryFileInfoEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileInformationClass = fileInformationClass;
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._ValidBytes = validBytes[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeQueryFileInfo(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeQueryFileInfo event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        validBytes[0] = e._ValidBytes;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before data is read from a file.</summary>
    public delegate void OnBeforeReadFileHandler(object sender, CbfilterBeforeReadFileEventArgs e);
    /// <summary>Fires before data is read from a file.</summary>
    [Description("Fires before data is read from a file.")]
    public event OnBeforeReadFileHandler OnBeforeReadFile;
    /// <summary>Fires before data is read from a file.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeReadFile(string fileName, long[] position, IntPtr buffer, int bufferLength, int[] bytesToRead, int direction, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeReadFile != null) {
        CbfilterBeforeReadFileEventArgs e = new CbfilterBeforeReadFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        // Position and BytesToRead are writable before the read. Buffer and BufferLength stay
        // fixed, so the byte count a handler sets should fit within BufferLength.
        e._Position = position[0];
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._BytesToRead = bytesToRead[0];
        e._Direction = direction;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeReadFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeReadFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        position[0] = e._Position;
        bytesToRead[0] = e._BytesToRead;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory is renamed or moved.</summary>
    public delegate void OnBeforeRenameOrMoveFileHandler(object sender, CbfilterBeforeRenameOrMoveFileEventArgs e);
    /// <summary>Fires before a file or directory is renamed or moved.</summary>
    [Description("Fires before a file or directory is renamed or moved.")]
    public event OnBeforeRenameOrMoveFileHandler OnBeforeRenameOrMoveFile;
    /// <summary>Fires before a file or directory is renamed or moved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeRenameOrMoveFile(string fileName, string newFileName, bool[] replaceIfExists, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeRenameOrMoveFile != null) {
        CbfilterBeforeRenameOrMoveFileEventArgs e = new CbfilterBeforeRenameOrMoveFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._NewFileName = newFileName;
        e._ReplaceIfExists = replaceIfExists[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeRenameOrMoveFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeRenameOrMoveFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        replaceIfExists[0] = e._ReplaceIfExists;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file's allocation size is changed.</summary>
    public delegate void OnBeforeSetAllocationSizeHandler(object sender, CbfilterBeforeSetAllocationSizeEventArgs e);
    /// <summary>Fires before a file's allocation size is changed.</summary>
    [Description("Fires before a file's allocation size is changed.")]
    public event OnBeforeSetAllocationSizeHandler OnBeforeSetAllocationSize;
    /// <summary>Fires before a file's allocation size is changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeSetAllocationSize(string fileName, long[] allocationSize, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeSetAllocationSize != null) {
        CbfilterBeforeSetAllocationSizeEventArgs e = new CbfilterBeforeSetAllocationSizeEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._AllocationSize = allocationSize[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeSetAllocationSize(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeSetAllocationSize event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        allocationSize[0] = e._AllocationSize;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory's attributes and/or times are changed.</summary>
    public delegate void OnBeforeSetFileAttributesHandler(object sender, CbfilterBeforeSetFileAttributesEventArgs e);
    /// <summary>Fires before a file or directory's attributes and/or times are changed.</summary>
    [Description("Fires before a file or directory's attributes and/or times are changed.")]
    public event OnBeforeSetFileAttributesHandler OnBeforeSetFileAttributes;
    /// <summary>Fires before a file or directory's attributes and/or times are changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeSetFileAttributes(string fileName, DateTime[] creationTime, DateTime[] lastAccessTime, DateTime[] lastWriteTime, DateTime[] changeTime, int[] attributes, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeSetFileAttributes != null) {
        CbfilterBeforeSetFileAttributesEventArgs e = new CbfilterBeforeSetFileAttributesEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._CreationTime = creationTime[0];
        e._LastAccessTime = lastAccessTime[0];
        e._LastWriteTime = lastWriteTime[0];
        e._ChangeTime = changeTime[0];
        e._Attributes = attributes[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeSetFileAttributes(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeSetFileAttributes event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        creationTime[0] = e._CreationTime;
        lastAccessTime[0] = e._LastAccessTime;
        lastWriteTime[0] = e._LastWriteTime;
        changeTime[0] = e._ChangeTime;
        attributes[0] = e._Attributes;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before information about a file or directory is changed.</summary>
    public delegate void OnBeforeSetFileInfoHandler(object sender, CbfilterBeforeSetFileInfoEventArgs e);
    /// <summary>Fires before information about a file or directory is changed.</summary>
    [Description("Fires before information about a file or directory is changed.")]
    public event OnBeforeSetFileInfoHandler OnBeforeSetFileInfo;
    /// <summary>Fires before information about a file or directory is changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeSetFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int[] validBytes, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeSetFileInfo != null) {
        CbfilterBeforeSetFileInfoEventArgs e = new CbfilterBeforeSetFileInfoEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileInformationClass = fileInformationClass;
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._ValidBytes = validBytes[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeSetFileInfo(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeSetFileInfo event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        validBytes[0] = e._ValidBytes;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file or directory's security attributes are changed.</summary>
    public delegate void OnBeforeSetFileSecurityHandler(object sender, CbfilterBeforeSetFileSecurityEventArgs e);
    /// <summary>Fires before a file or directory's security attributes are changed.</summary>
    [Description("Fires before a file or directory's security attributes are changed.")]
    public event OnBeforeSetFileSecurityHandler OnBeforeSetFileSecurity;
    /// <summary>Fires before a file or directory's security attributes are changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeSetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeSetFileSecurity != null) {
        CbfilterBeforeSetFileSecurityEventArgs e = new CbfilterBeforeSetFileSecurityEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._SecurityInformation = securityInformation;
        e._SecurityDescriptor = securityDescriptor;
        e._Length = length;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeSetFileSecurity(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeSetFileSecurity event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a file is resized.</summary>
    public delegate void OnBeforeSetFileSizeHandler(object sender, CbfilterBeforeSetFileSizeEventArgs e);
    /// <summary>Fires before a file is resized.</summary>
    [Description("Fires before a file is resized.")]
    public event OnBeforeSetFileSizeHandler OnBeforeSetFileSize;
    /// <summary>Fires before a file is resized.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeSetFileSize(string fileName, long[] size, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeSetFileSize != null) {
        CbfilterBeforeSetFileSizeEventArgs e = new CbfilterBeforeSetFileSizeEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Size = size[0];
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeSetFileSize(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeSetFileSize event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        size[0] = e._Size;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before all locked byte ranges in a file are unlocked.</summary>
    public delegate void OnBeforeUnlockAllHandler(object sender, CbfilterBeforeUnlockAllEventArgs e);
    /// <summary>Fires before all locked byte ranges in a file are unlocked.</summary>
    [Description("Fires before all locked byte ranges in a file are unlocked.")]
    public event OnBeforeUnlockAllHandler OnBeforeUnlockAll;
    /// <summary>Fires before all locked byte ranges in a file are unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeUnlockAll(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeUnlockAll != null) {
        CbfilterBeforeUnlockAllEventArgs e = new CbfilterBeforeUnlockAllEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeUnlockAll(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeUnlockAll event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before all locked byte ranges in a file, associated with a particular key, are unlocked.</summary>
    public delegate void OnBeforeUnlockAllByKeyHandler(object sender, CbfilterBeforeUnlockAllByKeyEventArgs e);
    /// <summary>Fires before all locked byte ranges in a file, associated with a particular key, are unlocked.</summary>
    [Description("Fires before all locked byte ranges in a file, associated with a particular key, are unlocked.")]
    public event OnBeforeUnlockAllByKeyHandler OnBeforeUnlockAllByKey;
    /// <summary>Fires before all locked byte ranges in a file, associated with a particular key, are unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeUnlockAllByKey(string fileName, long key, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeUnlockAllByKey != null) {
        CbfilterBeforeUnlockAllByKeyEventArgs e = new CbfilterBeforeUnlockAllByKeyEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Key = key;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeUnlockAllByKey(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeUnlockAllByKey event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before a particular locked byte range in a file is unlocked.</summary>
    public delegate void OnBeforeUnlockSingleHandler(object sender, CbfilterBeforeUnlockSingleEventArgs e);
    /// <summary>Fires before a particular locked byte range in a file is unlocked.</summary>
    [Description("Fires before a particular locked byte range in a file is unlocked.")]
    public event OnBeforeUnlockSingleHandler OnBeforeUnlockSingle;
    /// <summary>Fires before a particular locked byte range in a file is unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeUnlockSingle(string fileName, long[] offset, long[] length, long key, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeUnlockSingle != null) {
        CbfilterBeforeUnlockSingleEventArgs e = new CbfilterBeforeUnlockSingleEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Offset = offset[0];
        e._Length = length[0];
        e._Key = key;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeUnlockSingle(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeUnlockSingle event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        offset[0] = e._Offset;
        length[0] = e._Length;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires before data is written to a file.</summary>
    public delegate void OnBeforeWriteFileHandler(object sender, CbfilterBeforeWriteFileEventArgs e);
    /// <summary>Fires before data is written to a file.</summary>
    [Description("Fires before data is written to a file.")]
    public event OnBeforeWriteFileHandler OnBeforeWriteFile;
    /// <summary>Fires before data is written to a file.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireBeforeWriteFile(string fileName, long[] position, IntPtr buffer, int bufferLength, int[] bytesToWrite, int direction, IntPtr[] fileContext, IntPtr[] handleContext, bool[] processRequest, int[] resultCode)
    {
      if (OnBeforeWriteFile != null) {
        CbfilterBeforeWriteFileEventArgs e = new CbfilterBeforeWriteFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Position = position[0];
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._BytesToWrite = bytesToWrite[0];
        e._Direction = direction;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ProcessRequest = processRequest[0];
        e._ResultCode = resultCode[0];
        try {
          OnBeforeWriteFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the BeforeWriteFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        position[0] = e._Position;
        bytesToWrite[0] = e._BytesToWrite;
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        processRequest[0] = e._ProcessRequest;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when the application-defined data stored in one or more contexts needs to be cleaned up.</summary>
    public delegate void OnCleanupContextHandler(object sender, CbfilterCleanupContextEventArgs e);
    /// <summary>Fires when the application-defined data stored in one or more contexts needs to be cleaned up.</summary>
    [Description("Fires when the application-defined data stored in one or more contexts needs to be cleaned up.")]
    public event OnCleanupContextHandler OnCleanupContext;
    /// <summary>Fires when the application-defined data stored in one or more contexts needs to be cleaned up.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireCleanupContext(IntPtr fileContext, IntPtr handleContext, int[] resultCode)
    {
      if (OnCleanupContext != null) {
        CbfilterCleanupContextEventArgs e = new CbfilterCleanupContextEventArgs();
        e.Charset = obj._HH();
        // The contexts arrive by value because this event ends their lifetime. Only ResultCode
        // goes back.
        e._FileContext = fileContext;
        e._HandleContext = handleContext;
        e._ResultCode = resultCode[0];
        try {
          OnCleanupContext(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the CleanupContext event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a virtual file needs to be deleted.</summary>
    public delegate void OnDeleteVirtualFileHandler(object sender, CbfilterDeleteVirtualFileEventArgs e);
    /// <summary>Fires when a virtual file needs to be deleted.</summary>
    [Description("Fires when a virtual file needs to be deleted.")]
    public event OnDeleteVirtualFileHandler OnDeleteVirtualFile;
    /// <summary>Fires when a virtual file needs to be deleted.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireDeleteVirtualFile(string fileName, IntPtr[] fileContext, IntPtr[] handleContext, int[] resultCode)
    {
      if (OnDeleteVirtualFile != null) {
        CbfilterDeleteVirtualFileEventArgs e = new CbfilterDeleteVirtualFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileContext = fileContext[0];
        e._HandleContext = handleContext[0];
        e._ResultCode = resultCode[0];
        try {
          OnDeleteVirtualFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the DeleteVirtualFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        fileContext[0] = e._FileContext;
        handleContext[0] = e._HandleContext;
        resultCode[0] = e._ResultCode;
      }
    }
    /// <summary>Fires if an unhandled error occurs during an event.</summary>
    public delegate void OnErrorHandler(object sender, CbfilterErrorEventArgs e);
    /// <summary>Fires if an unhandled error occurs during an event.</summary>
    [Description("Fires if an unhandled error occurs during an event.")]
    public event OnErrorHandler OnError;
    /// <summary>Fires if an unhandled error occurs during an event.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description)
    {
      // No ReportEventError call is made here. A failing OnError handler is passed straight to the
      // backing object, so OnError never re-enters itself.
      if (OnError != null) {
        CbfilterErrorEventArgs e = new CbfilterErrorEventArgs();
        e.Charset = obj._HH();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          OnError(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj._tI(exception);
        }
      }
    }

    /// <summary>Fires once the filter has attached and filtering has started.</summary>
    public delegate void OnFilterStartHandler(object sender, CbfilterFilterStartEventArgs e);
    /// <summary>Fires once the filter has attached and filtering has started.</summary>
    [Description("Fires once the filter has attached and filtering has started.")]
    public event OnFilterStartHandler OnFilterStart;
    /// <summary>Fires once the filter has attached and filtering has started.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFilterStart(int[] resultCode)
    {
      if (OnFilterStart != null) {
        CbfilterFilterStartEventArgs e = new CbfilterFilterStartEventArgs();
        e.Charset = obj._HH();
        e._ResultCode = resultCode[0];
        try {
          OnFilterStart(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the FilterStart event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires once filtering has stopped and the filter has detached.</summary>
    public delegate void OnFilterStopHandler(object sender, CbfilterFilterStopEventArgs e);
    /// <summary>Fires once filtering has stopped and the filter has detached.</summary>
    [Description("Fires once filtering has stopped and the filter has detached.")]
    public event OnFilterStopHandler OnFilterStop;
    /// <summary>Fires once filtering has stopped and the filter has detached.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireFilterStop(int[] resultCode)
    {
      if (OnFilterStop != null) {
        CbfilterFilterStopEventArgs e = new CbfilterFilterStopEventArgs();
        e.Charset = obj._HH();
        e._ResultCode = resultCode[0];
        try {
          OnFilterStop(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the FilterStop event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when the OS marks a file or directory for deletion or removes such a mark.</summary>
    public delegate void OnNotifyCanFileBeDeletedHandler(object sender, CbfilterNotifyCanFileBeDeletedEventArgs e);
    /// <summary>Fires when the OS marks a file or directory for deletion or removes such a mark.</summary>
    [Description("Fires when the OS marks a file or directory for deletion or removes such a mark.")]
    public event OnNotifyCanFileBeDeletedHandler OnNotifyCanFileBeDeleted;
    /// <summary>Fires when the OS marks a file or directory for deletion or removes such a mark.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyCanFileBeDeleted(string fileName, bool canDelete, int status, int[] resultCode)
    {
      if (OnNotifyCanFileBeDeleted != null) {
        CbfilterNotifyCanFileBeDeletedEventArgs e = new CbfilterNotifyCanFileBeDeletedEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._CanDelete = canDelete;
        // The Notify events take most values by value. Only ResultCode is written back, so these
        // handlers observe and cannot change the operation.
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyCanFileBeDeleted(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyCanFileBeDeleted event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory handle has been closed.</summary>
    public delegate void OnNotifyCleanupFileHandler(object sender, CbfilterNotifyCleanupFileEventArgs e);
    /// <summary>Fires when a file or directory handle has been closed.</summary>
    [Description("Fires when a file or directory handle has been closed.")]
    public event OnNotifyCleanupFileHandler OnNotifyCleanupFile;
    /// <summary>Fires when a file or directory handle has been closed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyCleanupFile(string fileName, int[] resultCode)
    {
      if (OnNotifyCleanupFile != null) {
        CbfilterNotifyCleanupFileEventArgs e = new CbfilterNotifyCleanupFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyCleanupFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyCleanupFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory has been closed.</summary>
    public delegate void OnNotifyCloseFileHandler(object sender, CbfilterNotifyCloseFileEventArgs e);
    /// <summary>Fires when a file or directory has been closed.</summary>
    [Description("Fires when a file or directory has been closed.")]
    public event OnNotifyCloseFileHandler OnNotifyCloseFile;
    /// <summary>Fires when a file or directory has been closed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyCloseFile(string fileName, int[] resultCode)
    {
      if (OnNotifyCloseFile != null) {
        CbfilterNotifyCloseFileEventArgs e = new CbfilterNotifyCloseFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyCloseFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyCloseFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory has been created.</summary>
    public delegate void OnNotifyCreateFileHandler(object sender, CbfilterNotifyCreateFileEventArgs e);
    /// <summary>Fires when a file or directory has been created.</summary>
    [Description("Fires when a file or directory has been created.")]
    public event OnNotifyCreateFileHandler OnNotifyCreateFile;
    /// <summary>Fires when a file or directory has been created.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyCreateFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int status, int[] resultCode)
    {
      if (OnNotifyCreateFile != null) {
        CbfilterNotifyCreateFileEventArgs e = new CbfilterNotifyCreateFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._DesiredAccess = desiredAccess;
        e._Attributes = attributes;
        e._ShareMode = shareMode;
        e._Options = options;
        e._CreateDisposition = createDisposition;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyCreateFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyCreateFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a hard link has been created.</summary>
    public delegate void OnNotifyCreateHardLinkHandler(object sender, CbfilterNotifyCreateHardLinkEventArgs e);
    /// <summary>Fires when a hard link has been created.</summary>
    [Description("Fires when a hard link has been created.")]
    public event OnNotifyCreateHardLinkHandler OnNotifyCreateHardLink;
    /// <summary>Fires when a hard link has been created.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyCreateHardLink(string fileName, string linkName, int status, int[] resultCode)
    {
      if (OnNotifyCreateHardLink != null) {
        CbfilterNotifyCreateHardLinkEventArgs e = new CbfilterNotifyCreateHardLinkEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._LinkName = linkName;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyCreateHardLink(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyCreateHardLink event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory has been deleted.</summary>
    public delegate void OnNotifyDeleteFileHandler(object sender, CbfilterNotifyDeleteFileEventArgs e);
    /// <summary>Fires when a file or directory has been deleted.</summary>
    [Description("Fires when a file or directory has been deleted.")]
    public event OnNotifyDeleteFileHandler OnNotifyDeleteFile;
    /// <summary>Fires when a file or directory has been deleted.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyDeleteFile(string fileName, int[] resultCode)
    {
      if (OnNotifyDeleteFile != null) {
        CbfilterNotifyDeleteFileEventArgs e = new CbfilterNotifyDeleteFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyDeleteFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyDeleteFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a directory entry has been returned during directory enumeration.</summary>
    public delegate void OnNotifyEnumerateDirectoryHandler(object sender, CbfilterNotifyEnumerateDirectoryEventArgs e);
    /// <summary>Fires when a directory entry has been returned during directory enumeration.</summary>
    [Description("Fires when a directory entry has been returned during directory enumeration.")]
    public event OnNotifyEnumerateDirectoryHandler OnNotifyEnumerateDirectory;
    /// <summary>Fires when a directory entry has been returned during directory enumeration.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyEnumerateDirectory(string directoryName, string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size, long allocationSize, long fileId, int attributes, int status, int[] resultCode)
    {
      if (OnNotifyEnumerateDirectory != null) {
        CbfilterNotifyEnumerateDirectoryEventArgs e = new CbfilterNotifyEnumerateDirectoryEventArgs();
        e.Charset = obj._HH();
        e._DirectoryName = directoryName;
        e._FileName = fileName;
        e._CreationTime = creationTime;
        e._LastAccessTime = lastAccessTime;
        e._LastWriteTime = lastWriteTime;
        e._ChangeTime = changeTime;
        e._Size = size;
        e._AllocationSize = allocationSize;
        e._FileId = fileId;
        e._Attributes = attributes;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyEnumerateDirectory(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyEnumerateDirectory event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when the filter has been attached to a newly-mounted filesystem volume.</summary>
    public delegate void OnNotifyFilterAttachToVolumeHandler(object sender, CbfilterNotifyFilterAttachToVolumeEventArgs e);
    /// <summary>Fires when the filter has been attached to a newly-mounted filesystem volume.</summary>
    [Description("Fires when the filter has been attached to a newly-mounted filesystem volume.")]
    public event OnNotifyFilterAttachToVolumeHandler OnNotifyFilterAttachToVolume;
    /// <summary>Fires when the filter has been attached to a newly-mounted filesystem volume.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyFilterAttachToVolume(string volumeName, int[] resultCode)
    {
      if (OnNotifyFilterAttachToVolume != null) {
        CbfilterNotifyFilterAttachToVolumeEventArgs e = new CbfilterNotifyFilterAttachToVolumeEventArgs();
        e.Charset = obj._HH();
        e._VolumeName = volumeName;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyFilterAttachToVolume(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyFilterAttachToVolume event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when the filter has been detached from a filesystem volume.</summary>
    public delegate void OnNotifyFilterDetachFromVolumeHandler(object sender, CbfilterNotifyFilterDetachFromVolumeEventArgs e);
    /// <summary>Fires when the filter has been detached from a filesystem volume.</summary>
    [Description("Fires when the filter has been detached from a filesystem volume.")]
    public event OnNotifyFilterDetachFromVolumeHandler OnNotifyFilterDetachFromVolume;
    /// <summary>Fires when the filter has been detached from a filesystem volume.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyFilterDetachFromVolume(string volumeName, int[] resultCode)
    {
      if (OnNotifyFilterDetachFromVolume != null) {
        CbfilterNotifyFilterDetachFromVolumeEventArgs e = new CbfilterNotifyFilterDetachFromVolumeEventArgs();
        e.Charset = obj._HH();
        e._VolumeName = volumeName;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyFilterDetachFromVolume(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyFilterDetachFromVolume event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when an IRP_MJ_FILE_SYSTEM_CONTROL operation has occurred.</summary>
    public delegate void OnNotifyFsctlHandler(object sender, CbfilterNotifyFsctlEventArgs e);
    /// <summary>Fires when an IRP_MJ_FILE_SYSTEM_CONTROL operation has occurred.</summary>
    [Description("Fires when an IRP_MJ_FILE_SYSTEM_CONTROL operation has occurred.")]
    public event OnNotifyFsctlHandler OnNotifyFsctl;
    /// <summary>Fires when an IRP_MJ_FILE_SYSTEM_CONTROL operation has occurred.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyFsctl(string fileName, int fsControlCode, IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int outBufferValidBytes, int status, int[] resultCode)
    {
      if (OnNotifyFsctl != null) {
        CbfilterNotifyFsctlEventArgs e = new CbfilterNotifyFsctlEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FsControlCode = fsControlCode;
        e._InBuffer = inBuffer;
        e._InBufferLength = inBufferLength;
        e._InBufferValidBytes = inBufferValidBytes;
        e._OutBuffer = outBuffer;
        e._OutBufferLength = outBufferLength;
        e._OutBufferValidBytes = outBufferValidBytes;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyFsctl(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyFsctl event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory's security attributes have been retrieved.</summary>
    public delegate void OnNotifyGetFileSecurityHandler(object sender, CbfilterNotifyGetFileSecurityEventArgs e);
    /// <summary>Fires when a file or directory's security attributes have been retrieved.</summary>
    [Description("Fires when a file or directory's security attributes have been retrieved.")]
    public event OnNotifyGetFileSecurityHandler OnNotifyGetFileSecurity;
    /// <summary>Fires when a file or directory's security attributes have been retrieved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyGetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int status, int[] resultCode)
    {
      if (OnNotifyGetFileSecurity != null) {
        CbfilterNotifyGetFileSecurityEventArgs e = new CbfilterNotifyGetFileSecurityEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._SecurityInformation = securityInformation;
        e._SecurityDescriptor = securityDescriptor;
        e._Length = length;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyGetFileSecurity(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyGetFileSecurity event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file's size information has been retrieved.</summary>
    public delegate void OnNotifyGetFileSizesHandler(object sender, CbfilterNotifyGetFileSizesEventArgs e);
    /// <summary>Fires when a file's size information has been retrieved.</summary>
    [Description("Fires when a file's size information has been retrieved.")]
    public event OnNotifyGetFileSizesHandler OnNotifyGetFileSizes;
    /// <summary>Fires when a file's size information has been retrieved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyGetFileSizes(string fileName, long size, long allocationSize, int status, int[] resultCode)
    {
      if (OnNotifyGetFileSizes != null) {
        CbfilterNotifyGetFileSizesEventArgs e = new CbfilterNotifyGetFileSizesEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Size = size;
        e._AllocationSize = allocationSize;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyGetFileSizes(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyGetFileSizes event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when an IRP_MJ_DEVICE_CONTROL operation has occurred.</summary>
    public delegate void OnNotifyIoctlHandler(object sender, CbfilterNotifyIoctlEventArgs e);
    /// <summary>Fires when an IRP_MJ_DEVICE_CONTROL operation has occurred.</summary>
    [Description("Fires when an IRP_MJ_DEVICE_CONTROL operation has occurred.")]
    public event OnNotifyIoctlHandler OnNotifyIoctl;
    /// <summary>Fires when an IRP_MJ_DEVICE_CONTROL operation has occurred.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyIoctl(string fileName, int ioControlCode, IntPtr inBuffer, int inBufferLength, int inBufferValidBytes, IntPtr outBuffer, int outBufferLength, int outBufferValidBytes, int status, int[] resultCode)
    {
      if (OnNotifyIoctl != null) {
        CbfilterNotifyIoctlEventArgs e = new CbfilterNotifyIoctlEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._IoControlCode = ioControlCode;
        e._InBuffer = inBuffer;
        e._InBufferLength = inBufferLength;
        e._InBufferValidBytes = inBufferValidBytes;
        e._OutBuffer = outBuffer;
        e._OutBufferLength = outBufferLength;
        e._OutBufferValidBytes = outBufferValidBytes;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyIoctl(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyIoctl event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a range of bytes in a file has been locked.</summary>
    public delegate void OnNotifyLockHandler(object sender, CbfilterNotifyLockEventArgs e);
    /// <summary>Fires when a range of bytes in a file has been locked.</summary>
    [Description("Fires when a range of bytes in a file has been locked.")]
    public event OnNotifyLockHandler OnNotifyLock;
    /// <summary>Fires when a range of bytes in a file has been locked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyLock(string fileName, long offset, long length, long key, bool failImmediately, bool exclusiveLock, int status, int[] resultCode)
    {
      if (OnNotifyLock != null) {
        CbfilterNotifyLockEventArgs e = new CbfilterNotifyLockEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Offset = offset;
        e._Length = length;
        e._Key = key;
        e._FailImmediately = failImmediately;
        e._ExclusiveLock = exclusiveLock;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyLock(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyLock event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory has been opened.</summary>
    public delegate void OnNotifyOpenFileHandler(object sender, CbfilterNotifyOpenFileEventArgs e);
    /// <summary>Fires when a file or directory has been opened.</summary>
    [Description("Fires when a file or directory has been opened.")]
    public event OnNotifyOpenFileHandler OnNotifyOpenFile;
    /// <summary>Fires when a file or directory has been opened.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyOpenFile(string fileName, int desiredAccess, int attributes, int shareMode, int options, int createDisposition, int status, int[] resultCode)
    {
      if (OnNotifyOpenFile != null) {
        CbfilterNotifyOpenFileEventArgs e = new CbfilterNotifyOpenFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._DesiredAccess = desiredAccess;
        e._Attributes = attributes;
        e._ShareMode = shareMode;
        e._Options = options;
        e._CreateDisposition = createDisposition;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyOpenFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyOpenFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when information about a file or directory has been retrieved.</summary>
    public delegate void OnNotifyQueryFileInfoHandler(object sender, CbfilterNotifyQueryFileInfoEventArgs e);
    /// <summary>Fires when information about a file or directory has been retrieved.</summary>
    [Description("Fires when information about a file or directory has been retrieved.")]
    public event OnNotifyQueryFileInfoHandler OnNotifyQueryFileInfo;
    /// <summary>Fires when information about a file or directory has been retrieved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyQueryFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int validBytes, int status, int[] resultCode)
    {
      if (OnNotifyQueryFileInfo != null) {
        CbfilterNotifyQueryFileInfoEventArgs e = new CbfilterNotifyQueryFileInfoEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileInformationClass = fileInformationClass;
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._ValidBytes = validBytes;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyQueryFileInfo(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyQueryFileInfo event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when data has been read from a file.</summary>
    public delegate void OnNotifyReadFileHandler(object sender, CbfilterNotifyReadFileEventArgs e);
    /// <summary>Fires when data has been read from a file.</summary>
    [Description("Fires when data has been read from a file.")]
    public event OnNotifyReadFileHandler OnNotifyReadFile;
    /// <summary>Fires when data has been read from a file.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyReadFile(string fileName, long position, int bytesToRead, int direction, int bytesRead, int status, int[] resultCode)
    {
      if (OnNotifyReadFile != null) {
        CbfilterNotifyReadFileEventArgs e = new CbfilterNotifyReadFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Position = position;
        e._BytesToRead = bytesToRead;
        e._Direction = direction;
        e._BytesRead = bytesRead;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyReadFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyReadFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory has been renamed or moved.</summary>
    public delegate void OnNotifyRenameOrMoveFileHandler(object sender, CbfilterNotifyRenameOrMoveFileEventArgs e);
    /// <summary>Fires when a file or directory has been renamed or moved.</summary>
    [Description("Fires when a file or directory has been renamed or moved.")]
    public event OnNotifyRenameOrMoveFileHandler OnNotifyRenameOrMoveFile;
    /// <summary>Fires when a file or directory has been renamed or moved.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyRenameOrMoveFile(string fileName, string newFileName, int status, int[] resultCode)
    {
      if (OnNotifyRenameOrMoveFile != null) {
        CbfilterNotifyRenameOrMoveFileEventArgs e = new CbfilterNotifyRenameOrMoveFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._NewFileName = newFileName;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyRenameOrMoveFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyRenameOrMoveFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file's allocation size has been changed.</summary>
    public delegate void OnNotifySetAllocationSizeHandler(object sender, CbfilterNotifySetAllocationSizeEventArgs e);
    /// <summary>Fires when a file's allocation size has been changed.</summary>
    [Description("Fires when a file's allocation size has been changed.")]
    public event OnNotifySetAllocationSizeHandler OnNotifySetAllocationSize;
    /// <summary>Fires when a file's allocation size has been changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifySetAllocationSize(string fileName, long allocationSize, int status, int[] resultCode)
    {
      if (OnNotifySetAllocationSize != null) {
        CbfilterNotifySetAllocationSizeEventArgs e = new CbfilterNotifySetAllocationSizeEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._AllocationSize = allocationSize;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifySetAllocationSize(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifySetAllocationSize event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory's attributes and/or times have been changed.</summary>
    public delegate void OnNotifySetFileAttributesHandler(object sender, CbfilterNotifySetFileAttributesEventArgs e);
    /// <summary>Fires when a file or directory's attributes and/or times have been changed.</summary>
    [Description("Fires when a file or directory's attributes and/or times have been changed.")]
    public event OnNotifySetFileAttributesHandler OnNotifySetFileAttributes;
    /// <summary>Fires when a file or directory's attributes and/or times have been changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifySetFileAttributes(string fileName, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, int attributes, int status, int[] resultCode)
    {
      if (OnNotifySetFileAttributes != null) {
        CbfilterNotifySetFileAttributesEventArgs e = new CbfilterNotifySetFileAttributesEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._CreationTime = creationTime;
        e._LastAccessTime = lastAccessTime;
        e._LastWriteTime = lastWriteTime;
        e._ChangeTime = changeTime;
        e._Attributes = attributes;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifySetFileAttributes(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifySetFileAttributes event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when information about a file or directory has been changed.</summary>
    public delegate void OnNotifySetFileInfoHandler(object sender, CbfilterNotifySetFileInfoEventArgs e);
    /// <summary>Fires when information about a file or directory has been changed.</summary>
    [Description("Fires when information about a file or directory has been changed.")]
    public event OnNotifySetFileInfoHandler OnNotifySetFileInfo;
    /// <summary>Fires when information about a file or directory has been changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifySetFileInfo(string fileName, int fileInformationClass, IntPtr buffer, int bufferLength, int validBytes, int status, int[] resultCode)
    {
      if (OnNotifySetFileInfo != null) {
        CbfilterNotifySetFileInfoEventArgs e = new CbfilterNotifySetFileInfoEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._FileInformationClass = fileInformationClass;
        e._Buffer = buffer;
        e._BufferLength = bufferLength;
        e._ValidBytes = validBytes;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifySetFileInfo(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifySetFileInfo event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file or directory's security attributes have been changed.</summary>
    public delegate void OnNotifySetFileSecurityHandler(object sender, CbfilterNotifySetFileSecurityEventArgs e);
    /// <summary>Fires when a file or directory's security attributes have been changed.</summary>
    [Description("Fires when a file or directory's security attributes have been changed.")]
    public event OnNotifySetFileSecurityHandler OnNotifySetFileSecurity;
    /// <summary>Fires when a file or directory's security attributes have been changed.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifySetFileSecurity(string fileName, int securityInformation, IntPtr securityDescriptor, int length, int status, int[] resultCode)
    {
      if (OnNotifySetFileSecurity != null) {
        CbfilterNotifySetFileSecurityEventArgs e = new CbfilterNotifySetFileSecurityEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._SecurityInformation = securityInformation;
        e._SecurityDescriptor = securityDescriptor;
        e._Length = length;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifySetFileSecurity(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifySetFileSecurity event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a file has been resized.</summary>
    public delegate void OnNotifySetFileSizeHandler(object sender, CbfilterNotifySetFileSizeEventArgs e);
    /// <summary>Fires when a file has been resized.</summary>
    [Description("Fires when a file has been resized.")]
    public event OnNotifySetFileSizeHandler OnNotifySetFileSize;
    /// <summary>Fires when a file has been resized.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifySetFileSize(string fileName, long size, int status, int[] resultCode)
    {
      if (OnNotifySetFileSize != null) {
        CbfilterNotifySetFileSizeEventArgs e = new CbfilterNotifySetFileSizeEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Size = size;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifySetFileSize(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifySetFileSize event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when all locked byte ranges in a file have been unlocked.</summary>
    public delegate void OnNotifyUnlockAllHandler(object sender, CbfilterNotifyUnlockAllEventArgs e);
    /// <summary>Fires when all locked byte ranges in a file have been unlocked.</summary>
    [Description("Fires when all locked byte ranges in a file have been unlocked.")]
    public event OnNotifyUnlockAllHandler OnNotifyUnlockAll;
    /// <summary>Fires when all locked byte ranges in a file have been unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyUnlockAll(string fileName, int status, int[] resultCode)
    {
      if (OnNotifyUnlockAll != null) {
        CbfilterNotifyUnlockAllEventArgs e = new CbfilterNotifyUnlockAllEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyUnlockAll(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyUnlockAll event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when all locked byte ranges in a file, associated with a particular key, have been unlocked.</summary>
    public delegate void OnNotifyUnlockAllByKeyHandler(object sender, CbfilterNotifyUnlockAllByKeyEventArgs e);
    /// <summary>Fires when all locked byte ranges in a file, associated with a particular key, have been unlocked.</summary>
    [Description("Fires when all locked byte ranges in a file, associated with a particular key, have been unlocked.")]
    public event OnNotifyUnlockAllByKeyHandler OnNotifyUnlockAllByKey;
    /// <summary>Fires when all locked byte ranges in a file, associated with a particular key, have been unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyUnlockAllByKey(string fileName, long key, int status, int[] resultCode)
    {
      if (OnNotifyUnlockAllByKey != null) {
        CbfilterNotifyUnlockAllByKeyEventArgs e = new CbfilterNotifyUnlockAllByKeyEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Key = key;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyUnlockAllByKey(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyUnlockAllByKey event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when a particular locked byte range in a file has been unlocked.</summary>
    public delegate void OnNotifyUnlockSingleHandler(object sender, CbfilterNotifyUnlockSingleEventArgs e);
    /// <summary>Fires when a particular locked byte range in a file has been unlocked.</summary>
    [Description("Fires when a particular locked byte range in a file has been unlocked.")]
    public event OnNotifyUnlockSingleHandler OnNotifyUnlockSingle;
    /// <summary>Fires when a particular locked byte range in a file has been unlocked.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyUnlockSingle(string fileName, long offset, long length, long key, int status, int[] resultCode)
    {
      if (OnNotifyUnlockSingle != null) {
        CbfilterNotifyUnlockSingleEventArgs e = new CbfilterNotifyUnlockSingleEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Offset = offset;
        e._Length = length;
        e._Key = key;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyUnlockSingle(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyUnlockSingle event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires when data has been written to a file.</summary>
    public delegate void OnNotifyWriteFileHandler(object sender, CbfilterNotifyWriteFileEventArgs e);
    /// <summary>Fires when data has been written to a file.</summary>
    [Description("Fires when data has been written to a file.")]
    public event OnNotifyWriteFileHandler OnNotifyWriteFile;
    /// <summary>Fires when data has been written to a file.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireNotifyWriteFile(string fileName, long position, int bytesToWrite, int direction, int bytesWritten, int status, int[] resultCode)
    {
      if (OnNotifyWriteFile != null) {
        CbfilterNotifyWriteFileEventArgs e = new CbfilterNotifyWriteFileEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._Position = position;
        e._BytesToWrite = bytesToWrite;
        e._Direction = direction;
        e._BytesWritten = bytesWritten;
        e._Status = status;
        e._ResultCode = resultCode[0];
        try {
          OnNotifyWriteFile(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the NotifyWriteFile event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires to allow file access to be dynamically redirected another location.</summary>
    public delegate void OnReparseFileNameHandler(object sender, CbfilterReparseFileNameEventArgs e);
    /// <summary>Fires to allow file access to be dynamically redirected another location.</summary>
    [Description("Fires to allow file access to be dynamically redirected another location.")]
    public event OnReparseFileNameHandler OnReparseFileName;
    /// <summary>Fires to allow file access to be dynamically redirected another location.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireReparseFileName(string fileName, int desiredAccess, string reparsedFileName, string[] newFileName, int[] resultCode)
    {
      if (OnReparseFileName != null) {
        CbfilterReparseFileNameEventArgs e = new CbfilterReparseFileNameEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._DesiredAccess = desiredAccess;
        e._ReparsedFileName = reparsedFileName;
        // NewFileName is the only name written back. A handler redirects the open by assigning it,
        // and FileName and ReparsedFileName stay inputs.
        e._NewFileName = newFileName[0];
        e._ResultCode = resultCode[0];
        try {
          OnReparseFileName(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the ReparseFileName event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        newFileName[0] = e._NewFileName;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires if an open operation returns STATUS_REPARSE so that the application can respond to the reparse point.</summary>
    public delegate void OnReparseWithTagHandler(object sender, CbfilterReparseWithTagEventArgs e);
    /// <summary>Fires if an open operation returns STATUS_REPARSE so that the application can respond to the reparse point.</summary>
    [Description("Fires if an open operation returns STATUS_REPARSE so that the application can respond to the reparse point.")]
    public event OnReparseWithTagHandler OnReparseWithTag;
    /// <summary>Fires if an open operation returns STATUS_REPARSE so that the application can respond to the reparse point.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireReparseWithTag(string fileName, int reparseTag, IntPtr reparseBuffer, int reparseBufferLength, bool[] reissueIO, int[] resultCode)
    {
      if (OnReparseWithTag != null) {
        CbfilterReparseWithTagEventArgs e = new CbfilterReparseWithTagEventArgs();
        e.Charset = obj._HH();
        e._FileName = fileName;
        e._ReparseTag = reparseTag;
        e._ReparseBuffer = reparseBuffer;
        e._ReparseBufferLength = reparseBufferLength;
        // ReissueIO is copied back, so a handler decides whether the open is sent again after the
        // reparse point is handled.
        e._ReissueIO = reissueIO[0];
        e._ResultCode = resultCode[0];
        try {
          OnReparseWithTag(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the ReparseWithTag event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        reissueIO[0] = e._ReissueIO;
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires just after a new worker thread is created.</summary>
    public delegate void OnWorkerThreadCreationHandler(object sender, CbfilterWorkerThreadCreationEventArgs e);
    /// <summary>Fires just after a new worker thread is created.</summary>
    [Description("Fires just after a new worker thread is created.")]
    public event OnWorkerThreadCreationHandler OnWorkerThreadCreation;
    /// <summary>Fires just after a new worker thread is created.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireWorkerThreadCreation(int[] resultCode)
    {
      if (OnWorkerThreadCreation != null) {
        CbfilterWorkerThreadCreationEventArgs e = new CbfilterWorkerThreadCreationEventArgs();
        e.Charset = obj._HH();
        e._ResultCode = resultCode[0];
        try {
          OnWorkerThreadCreation(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the WorkerThreadCreation event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
        resultCode[0] = e._ResultCode;
      }
    }

    /// <summary>Fires just before a worker thread is terminated.</summary>
    public delegate void OnWorkerThreadTerminationHandler(object sender, CbfilterWorkerThreadTerminationEventArgs e);
    /// <summary>Fires just before a worker thread is terminated.</summary>
    [Description("Fires just before a worker thread is terminated.")]
    public event OnWorkerThreadTerminationHandler OnWorkerThreadTermination;
    /// <summary>Fires just before a worker thread is terminated.</summary>
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
    public void FireWorkerThreadTermination()
    {
      // This event has no result code. A handler can only observe the termination.
      if (OnWorkerThreadTermination != null) {
        CbfilterWorkerThreadTerminationEventArgs e = new CbfilterWorkerThreadTerminationEventArgs();
        e.Charset = obj._HH();
        try {
          OnWorkerThreadTermination(this, e);
        }catch (Exception ex) {
          _ci exception = new _ci(ex, -1, "An unhandled error occurred in the WorkerThreadTermination event handler: " + ex.Message);
          ReportEventError(exception);
          obj._tI(exception);
        }
      }
    }

#region Shared Events Methods

    /// <summary>
    /// This raises OnError directly with the code and description taken from the wrapped exception.
    /// It is used by every Fire method except FireError.
    /// </summary>
    private void ReportEventError(_ci ce)
    {
      if (OnError != null) {
        CbfilterErrorEventArgs e = new CbfilterErrorEventArgs();
        e._ErrorCode = ce._cg();
        e._Description = ce._YB();
        OnError(this, e);
      }
    }
#endregion

#endregion

    /// <summary>Whether the component is active and processing requests.</summary>
    [DefaultValue(false)]
    [Category("CBFilter")]
    [Description("Whether the component is active and processing requests.")]
    public bool Active
    {
      get
      {
        // Every property and method below rethrows the backing object's exception type as
        // CBFSFilterCbfilterException. Callers only need to catch the public type.
        try {
          return obj._MB();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>The altitude the component's system driver should use when operating in minifilter mode.</summary>
    [DefaultValue(-1)]
    [Category("CBFilter")]
    [Description("The altitude the component's system driver should use when operating in minifilter mode.")]
    public int Altitude
    {
      get
      {
        try {
          return obj._kn();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
      set
      {
        try {
          obj._ZE(value);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>Collection of default rules.</summary>
    [Category("CBFilter")]
    [Description("Collection of default rules.")]
    public FileDefaultRuleList DefaultRules
    {
      get
      {
        try {
        		// A new list wrapper is built on every read. Cache the instance to iterate it
        		// several times instead of re-reading the property.
        		return new FileDefaultRuleList(obj._1B(), true);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>The file flushing and closing behavior that the component's system driver should enforce.</summary>
    [DefaultValue(0)]
    [Category("CBFilter")]
    [Description("The file flushing and closing behavior that the component's system driver should enforce.")]
    public int FileFlushingBehavior
    {
      get
      {
        try {
          return obj._Hf();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
      set
      {
        try {
          obj._KO(value);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>The filter mode the component's system driver should use.</summary>
    [DefaultValue(1)]
    [Category("CBFilter")]
    [Description("The filter mode the component's system driver should use.")]
    public int FilterMode
    {
      get
      {
        try {
          return obj._LM();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
      set
      {
        try {
          obj._0M(value);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>Collection of filter rules.</summary>
    [Category("CBFilter")]
    [Description("Collection of filter rules.")]
    public FileFilterRuleList FilterRules
    {
      get
      {
        try {
        		// A new wrapper is built on every read. Two reads do not return the same object
        		// reference.
        		return new FileFilterRuleList(obj._Vj(), true);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>The events that should be fired when a filesystem volume is mounted to or unmounted from the system.</summary>
    [DefaultValue(0)]
    [Category("CBFilter")]
    [Description("The events that should be fired when a filesystem volume is mounted to or unmounted from the system.")]
    public int FireVolumeEvents
    {
      get
      {
        try {
          return obj._Qf();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
      set
      {
        try {
          obj._cP(value);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>Collection of passthrough rules.</summary>
    [Category("CBFilter")]
    [Description("Collection of passthrough rules.")]
    public FilePassthroughRuleList PassthroughRules
    {
      get
      {
        try {
        		// A new wrapper is built on each access, as for the other rule lists.
        		return new FilePassthroughRuleList(obj._GN(), true);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>Whether cached file read/write requests should be processed.</summary>
    [DefaultValue(false)]
    [Category("CBFilter")]
    [Description("Whether cached file read/write requests should be processed.")]
    public bool ProcessCachedIORequests
    {
      get
      {
        try {
          return obj._Eh();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
      set
      {
        try {
          obj._wF(value);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>Whether failed requests should be processed.</summary>
    [DefaultValue(false)]
    [Category("CBFilter")]
    [Description("Whether failed requests should be processed.")]
    public bool ProcessFailedRequests
    {
      get
      {
        try {
          return obj._eg();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
      set
      {
        try {
          obj._lD(value);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>Collection of reparse rules.</summary>
    [Category("CBFilter")]
    [Description("Collection of reparse rules.")]
    public FileReparseRuleList ReparseRules
    {
      get
      {
        try {
        		// A new wrapper is built on each access, as for the other rule lists.
        		return new FileReparseRuleList(obj._Mf(), true);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>Whether events should be fired on a single worker thread, or many.</summary>
    [DefaultValue(false)]
    [Category("CBFilter")]
    [Description("Whether events should be fired on a single worker thread, or many.")]
    public bool SerializeEvents
    {
      get
      {
        try {
          return obj._eA();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
      set
      {
        try {
          obj._HG(value);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>Stores application-defined data specific to this instance of the component.</summary>
    [DefaultValue(0L)]
    [Category("CBFilter")]
    [Description("Stores application-defined data specific to this instance of the component.")]
    public long Tag
    {
      get
      {
        try {
          return obj._Xm();
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
      set
      {
        try {
          obj._j(value);
        }catch (_ci ex) {
          throw new CBFSFilterCbfilterException(ex);
        }
      }
    }

    /// <summary>
    /// Adds to the size of the current event's write buffer.
    /// </summary>
    /// <param name="extraBytes">The number of bytes to add to the size of the write buffer.</param>
    public bool AddBytesToWriteBuffer(int extraBytes)
    {
      try {
        return obj._Se(extraBytes);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Adds a default rule.
    /// </summary>
    /// <param name="mask">The mask specifying which files are included or excluded.</param>
    /// <param name="accessFlags">Flags indicating which access types to include or exclude.</param>
    /// <param name="productGUID">The unique ID of the product for which the rule should be added.</param>
    public bool AddDefaultRule(string mask, int accessFlags, string productGUID)
    {
      try {
        return obj._9g(mask, accessFlags, productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Adds a filter mode rule to include or exclude files from the filter.
    /// </summary>
    /// <param name="mask">The wildcard pattern used to match file names.</param>
    /// <param name="accessFlags">Flags indicating the types of I/O to include or exclude.</param>
    /// <param name="controlFlags">Flags indicating the action to take for a matching file.</param>
    /// <param name="notifyFlags">Flags indicating when an event should be fired for a matching file.</param>
    public bool AddFilterRule(string mask, int accessFlags, long controlFlags, long notifyFlags)
    {
      try {
        return obj._wM(mask, accessFlags, controlFlags, notifyFlags);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Adds an extended filter rule to include or exclude files from the filter.
    /// </summary>
    /// <param name="mask">The wildcard pattern used to match file names.</param>
    /// <param name="eaName">The name of an extended attribute in the file to include or exclude.</param>
    /// <param name="accessFlags">Flags indicating the types of I/O to include or exclude.</param>
    /// <param name="controlFlags">Flags indicating the action to take for a matching file.</param>
    /// <param name="notifyFlags">Flags indicating when an event should be fired for a matching file.</param>
    /// <param name="minSize">The minimum size of a file or directory to include.</param>
    /// <param name="maxSize">The maximum size of a file or directory to include.</param>
    /// <param name="includedAttributes">A bit array indicating the OS attributes a file or directory must have to be included.</param>
    /// <param name="excludedAttributes">A bit array indicating the OS attributes a file or directory must not have to be included.</param>
    public bool AddFilterRuleEx(string mask, string eaName, int accessFlags, long controlFlags, long notifyFlags, long minSize, long maxSize, long includedAttributes, long excludedAttributes)
    {
      try {
        return obj._Zp(mask, eaName, accessFlags, controlFlags, notifyFlags, minSize, maxSize, includedAttributes, excludedAttributes);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Adds a passthrough rule to include or exclude files from the filter.
    /// </summary>
    /// <param name="mask">The wildcard pattern used to match file names.</param>
    /// <param name="accessFlags">Flags indicating the types of I/O to include or exclude.</param>
    /// <param name="controlFlags">Flags indicating the action to take for a matching file.</param>
    /// <param name="notifyFlags">Flags indicating when an event should be fired for a matching file.</param>
    public bool AddPassthroughRule(string mask, int accessFlags, long controlFlags, long notifyFlags)
    {
      try {
        return obj._QC(mask, accessFlags, controlFlags, notifyFlags);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Adds an extended passthrough rule to include or exclude files from the filter.
    /// </summary>
    /// <param name="mask">The wildcard pattern used to match file names.</param>
    /// <param name="eaName">The name of an extended attribute in the file to include or exclude.</param>
    /// <param name="accessFlags">Flags indicating the types of I/O to include or exclude.</param>
    /// <param name="controlFlags">Flags indicating the action to take for a matching file.</param>
    /// <param name="notifyFlags">Flags indicating when an event should be fired for a matching file.</param>
    /// <param name="minSize">The minimum size of a file or directory to include.</param>
    /// <param name="maxSize">The maximum size of a file or directory to include.</param>
    /// <param name="includedAttributes">A bit array indicating the OS attributes a file or directory must have to be included.</param>
    /// <param name="excludedAttributes">A bit array indicating the OS attributes a file or directory must not have to be included.</param>
    public bool AddPassthroughRuleEx(string mask, string eaName, int accessFlags, long controlFlags, long notifyFlags, long minSize, long maxSize, long includedAttributes, long excludedAttributes)
    {
      try {
        return obj._NF(mask, eaName, accessFlags, controlFlags, notifyFlags, minSize, maxSize, includedAttributes, excludedAttributes);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Adds a reparse rule.
    /// </summary>
    /// <param name="mask">The wildcard pattern used to match names being opened by applications.</param>
    /// <param name="reparseMask">The pattern that matching names are redirected to.</param>
    /// <param name="productGUID">The unique ID of the product for which the rule should be added.</param>
    /// <param name="flags">Flags indicating the type of reparse behavior to enable.</param>
    public bool AddReparseRule(string mask, string reparseMask, string productGUID, int flags)
    {
      try {
        return obj._TF(mask, reparseMask, productGUID, flags);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Closes the snapshot of default rules currently open in the component.
    /// </summary>
    public void CloseDefaultRulesSnapshot()
    {
      try {
        obj._Hm();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Closes the snapshot of reparse rules currently open in the component.
    /// </summary>
    public void CloseReparseRulesSnapshot()
    {
      try {
        obj._ji();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    public string Config(string configurationString)
    {
      // The exact, case-sensitive string "NodeID" is answered here without reaching obj. Every
      // other key is passed on to obj.
      if (configurationString == "NodeID") {
        return _Mo._Ae();
      }

      try {
        return obj._xN(configurationString);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Retrieves a snapshot of all default rules for a given product.
    /// </summary>
    /// <param name="productGUID">The unique ID of the product from which to read default rules.</param>
    public void CreateDefaultRulesSnapshot(string productGUID)
    {
      try {
        obj._of(productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Creates or opens a file or I/O device.
    /// </summary>
    /// <param name="fileName">The name of the file or device to be created or opened.</param>
    /// <param name="synchronize">Whether to enable synchronized I/O on the handle.</param>
    /// <param name="desiredAccess">The access to the file or device.</param>
    /// <param name="creationDisposition">Specifies whether to create a new file or directory or open an existing file or directory.</param>
    /// <param name="flagsAndAttributes">The file or device attributes and flags.</param>
    /// <param name="closeImmediately">Whether the handle should be closed immediately.</param>
    public long CreateFileDirect(string fileName, bool synchronize, int desiredAccess, int creationDisposition, int flagsAndAttributes, bool closeImmediately)
    {
      try {
        return obj._ZK(fileName, synchronize, desiredAccess, creationDisposition, flagsAndAttributes, closeImmediately);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Creates a stream to access a file directly.
    /// </summary>
    /// <param name="fileName">The name of the file or device to be created or opened.</param>
    /// <param name="synchronize">Whether to enable synchronized I/O on the handle.</param>
    /// <param name="desiredAccess">The access to the file or device.</param>
    /// <param name="creationDisposition">Specifies whether to create a new file or directory or open an existing file or directory.</param>
    /// <param name="flagsAndAttributes">The file or device attributes and flags.</param>
    public CBFSFilterStream CreateFileDirectAsStream(string fileName, bool synchronize, int desiredAccess, int creationDisposition, int flagsAndAttributes)
    {
      try {
        // The value returned by the backing object is wrapped into a stream. Exceptions from
        // either step surface as CBFSFilterCbfilterException.
        return new CBFSFilterStream(obj._Sd(fileName, synchronize, desiredAccess, creationDisposition, flagsAndAttributes));
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Retrieves a snapshot of all reparse rules for a given product.
    /// </summary>
    /// <param name="productGUID">The unique ID of the product from which to read reparse rules.</param>
    public void CreateReparseRulesSnapshot(string productGUID)
    {
      try {
        obj._WH(productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Creates a virtual file.
    /// </summary>
    /// <param name="fileName">The name of the file to be created.</param>
    /// <param name="desiredAccess">The access to the file.</param>
    /// <param name="shareMode">The sharing mode of the file.</param>
    /// <param name="creationDisposition">Specifies whether to create a new file or open an existing file.</param>
    /// <param name="flagsAndAttributes">The file attributes and flags.</param>
    public long CreateVirtualFile(string fileName, int desiredAccess, int shareMode, int creationDisposition, int flagsAndAttributes)
    {
      try {
        return obj._RB(fileName, desiredAccess, shareMode, creationDisposition, flagsAndAttributes);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Deletes all filter mode rules.
    /// </summary>
    public bool DeleteAllFilterRules()
    {
      try {
        return obj._1J();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Deletes all passthrough rules.
    /// </summary>
    public bool DeleteAllPassthroughRules()
    {
      try {
        return obj._IO();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Deletes all reparse rules.
    /// </summary>
    /// <param name="productGUID">The unique ID of the product from which to delete all reparse rules.</param>
    public bool DeleteAllReparseRules(string productGUID)
    {
      try {
        return obj._rI(productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Deletes a default rule.
    /// </summary>
    /// <param name="mask">The mask specifying which files are included or excluded.</param>
    /// <param name="accessFlags">Flags indicating which access types to include or exclude.</param>
    /// <param name="productGUID">The unique ID of the product from which the rule should be deleted.</param>
    public bool DeleteDefaultRule(string mask, int accessFlags, string productGUID)
    {
      try {
        return obj._NJ(mask, accessFlags, productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Deletes a filter mode rule.
    /// </summary>
    /// <param name="mask">The wildcard pattern used to match file names.</param>
    /// <param name="accessFlags">Flags indicating the types of I/O to include or exclude.</param>
    /// <param name="controlFlags">Flags indicating the action to take for a matching file.</param>
    /// <param name="notifyFlags">Flags indicating when an event should be fired for a matching file.</param>
    public bool DeleteFilterRule(string mask, int accessFlags, long controlFlags, long notifyFlags)
    {
      try {
        return obj._Ro(mask, accessFlags, controlFlags, notifyFlags);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Deletes a passthrough rule.
    /// </summary>
    /// <param name="mask">The wildcard pattern used to match file names.</param>
    /// <param name="accessFlags">Flags indicating the types of I/O to include or exclude.</param>
    /// <param name="controlFlags">Flags indicating the action to take for a matching file.</param>
    /// <param name="notifyFlags">Flags indicating when an event should be fired for a matching file.</param>
    public bool DeletePassthroughRule(string mask, int accessFlags, long controlFlags, long notifyFlags)
    {
      try {
        return obj._me(mask, accessFlags, controlFlags, notifyFlags);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Deletes a reparse rule.
    /// </summary>
    /// <param name="mask">The wildcard pattern used to match names being opened by applications.</param>
    /// <param name="productGUID">The unique ID of the product from which the rule should be removed.</param>
    public bool DeleteReparseRule(string mask, string productGUID)
    {
      try {
        return obj._fF(mask, productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Checks whether a file path matches a wildcard pattern.
    /// </summary>
    /// <param name="mask">The wildcard pattern to match against.</param>
    /// <param name="fileName">The path or name of the file to check.</param>
    /// <param name="caseSensitive">Whether the method should perform case-sensitive matching.</param>
    public bool FileMatchesMask(string mask, string fileName, bool caseSensitive)
    {
      try {
        return obj._yK(mask, fileName, caseSensitive);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Sends queued notifications to the installed filter driver.
    /// </summary>
    public bool FlushNotificationQueue()
    {
      try {
        return obj._Wg();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    public int GetDriverStatus(string productGUID)
    {
      try {
        return obj._aI(productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Returns the version number of a driver currently installed on the system.
    /// </summary>
    /// <param name="productGUID">The unique ID of the product to query.</param>
    public long GetDriverVersion(string productGUID)
    {
      try {
        return obj._wE(productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Retrieves the ID of the process that opened the file handle of the current event.
    /// </summary>
    public int GetHandleCreatorProcessId()
    {
      try {
        return obj._Ce();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Returns the name of the process that opened the file handle of the current event.
    /// </summary>
    public string GetHandleCreatorProcessName()
    {
      try {
        return obj._VG();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Retrieves the ID of the thread that opened the file handle of the current event.
    /// </summary>
    public int GetHandleCreatorThreadId()
    {
      try {
        return obj._vf();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Retrieves the security token of the process that opened the file handle of the current event.
    /// </summary>
    public long GetHandleCreatorToken()
    {
      try {
        return obj._Ci();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Retrieves the ID of the process that is performing the current file event.
    /// </summary>
    public int GetOriginatorProcessId()
    {
      try {
        return obj._ob();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Returns the name of the process that is performing the current file event.
    /// </summary>
    public string GetOriginatorProcessName()
    {
      try {
        return obj._dP();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Retrieves the ID of the thread that is performing the current file event.
    /// </summary>
    public int GetOriginatorThreadId()
    {
      try {
        return obj._9A();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Retrieves the security token of the process that is performing the current file event.
    /// </summary>
    public long GetOriginatorToken()
    {
      try {
        return obj._FP();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Gets the reparse target for the given rule mask.
    /// </summary>
    /// <param name="mask">The mask of the reparse rule to look up.</param>
    /// <param name="productGUID">The unique ID of the product for which the rule should be looked up.</param>
    public string GetReparseRuleByMask(string mask, string productGUID)
    {
      try {
        return obj._Mc(mask, productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Returns a volume GUID.
    /// </summary>
    public string GetVolumeGUID()
    {
      try {
        return obj._Ag();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Initializes the component for the specified product.
    /// </summary>
    /// <param name="productGUID">The unique ID of the product.</param>
    public void Initialize(string productGUID)
    {
      try {
        obj._xH(productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    public bool Install(string cabFileName, string productGUID, string pathToInstall, int filterMode, int altitude, int flags)
    {
      try {
        return obj._gI(cabFileName, productGUID, pathToInstall, filterMode, altitude, flags);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Checks whether a given file will be filtered.
    /// </summary>
    /// <param name="fileName">The name of the file or device to be checked.</param>
    public bool IsFileFiltered(string fileName)
    {
      try {
        return obj._Pf(fileName);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Converts an NTSTATUS value into the equivalent Win32 error code.
    /// </summary>
    /// <param name="status">The NTSTATUS value to convert.</param>
    public int NtStatusToWin32Error(int status)
    {
      try {
        return obj._Oc(status);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Resets the timeout for the current event.
    /// </summary>
    /// <param name="timeout">The number of milliseconds the application has to handle the event before it times out.</param>
    public bool ResetTimeout(int timeout)
    {
      try {
        // The timeout is given in milliseconds and applies to the event that is currently being
        // handled.
        return obj._NM(timeout);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Changes the size of the file.
    /// </summary>
    /// <param name="fileHandle">The handle of the file to change the size of.</param>
    /// <param name="size">The new size of the file.</param>
    public bool SetFileSizeDirect(long fileHandle, long size)
    {
      try {
        return obj._WA(fileHandle, size);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Shuts down or reboots the machine, optionally with a prompting dialog.
    /// </summary>
    /// <param name="shutdownPrompt">Text to display in the dialog or empty to skip.</param>
    /// <param name="timeout">The number of seconds to display the dialog.</param>
    /// <param name="forceCloseApps">Force apps to close when the dialog expires.</param>
    /// <param name="reboot">Reboot the computer when the dialog expires.</param>
    public bool ShutdownSystem(string shutdownPrompt, int timeout, bool forceCloseApps, bool reboot)
    {
      try {
        return obj._Jk(shutdownPrompt, timeout, forceCloseApps, reboot);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    public void StartFilter(int timeout)
    {
      try {
        obj._4C(timeout);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    public void StopFilter(bool waitForDetach)
    {
      try {
        obj._Vg(waitForDetach);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    public bool SuspendDefaultRules(string productGUID)
    {
      try {
        return obj._Xo(productGUID);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    /// <summary>
    ///   Suspends file event notifications.
    /// </summary>
    public void SuspendFileEvents()
    {
      try {
        obj._WG();
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    public bool ToggleProcessProtection(bool enabled)
    {
      try {
        return obj._1g(enabled);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

    public bool Uninstall(string cabFileName, string productGUID, string installedPath, int flags)
    {
      try {
        return obj._LO(cabFileName, productGUID, installedPath, flags);
      }catch (_ci ex) {
        throw new CBFSFilterCbfilterException(ex);
      }
    }

  }

}
