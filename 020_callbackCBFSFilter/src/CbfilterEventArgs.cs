/*
 * Defines the argument objects passed to filter notification, reparse, worker-thread and
 * asynchronous-completion events. Every value lives in an internal field, so only code in the same
 * assembly can assign it, and a public getter exposes it to handlers as read-only. The settable
 * properties are ResultCode (on every class except the worker-thread termination and completion
 * arguments), NewFileName on file-name reparsing and ReissueIO on tag reparsing. These are
 * therefore the only values an instance can carry out of a handler. Fields that are never assigned
 * keep their defaults: zero, false, null, IntPtr.Zero, or the zero file time for timestamps.
 */
namespace callback.CBFSFilter {

using System;

/// <summary>
/// Arguments for a byte-range lock notification: Offset and Length describe the range as Int64
/// values, Key and the two flags come with the request, and only ResultCode can be changed by a
/// handler.
/// </summary>
public class CbfilterNotifyLockEventArgs : System.EventArgs {
  /// <summary>
  /// Internal with no public accessor, so handlers cannot read it; the same field appears on every
  /// class here except the completion arguments.
  /// </summary>
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int64 _Offset;
  public Int64 Offset {
    get {
      return this._Offset;
    }
  }

  internal Int64 _Length;
  public Int64 Length {
    get {
      return this._Length;
    }
  }

  internal Int64 _Key;
  public Int64 Key {
    get {
      return this._Key;
    }
  }

  internal bool _FailImmediately;
  public bool FailImmediately {
    get {
      return this._FailImmediately;
    }
  }

  internal bool _ExclusiveLock;
  public bool ExclusiveLock {
    get {
      return this._ExclusiveLock;
    }
  }

  /// <summary>
  /// Has no setter, unlike ResultCode below, so a handler can inspect this value but cannot replace
  /// it.
  /// </summary>
  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  /// <summary>
  /// Starts at zero because Int32 fields default to zero, so a handler that never assigns it leaves
  /// zero in place.
  /// </summary>
  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for an open-file notification; access, attributes, share mode, options and disposition
/// are raw Int32 values rather than enums, so any flag tests are done on the numbers directly.
/// </summary>
public class CbfilterNotifyOpenFileEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int32 _DesiredAccess;
  public Int32 DesiredAccess {
    get {
      return this._DesiredAccess;
    }
  }

  internal Int32 _Attributes;
  public Int32 Attributes {
    get {
      return this._Attributes;
    }
  }

  internal Int32 _ShareMode;
  public Int32 ShareMode {
    get {
      return this._ShareMode;
    }
  }

  internal Int32 _Options;
  public Int32 Options {
    get {
      return this._Options;
    }
  }

  internal Int32 _CreateDisposition;
  public Int32 CreateDisposition {
    get {
      return this._CreateDisposition;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a query-file-information notification. Buffer is a raw unmanaged pointer paired
/// with BufferLength and ValidBytes, and nothing here checks that the counts fit the buffer, so
/// they are only as consistent as the code that assigns them.
/// </summary>
public class CbfilterNotifyQueryFileInfoEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int32 _FileInformationClass;
  public Int32 FileInformationClass {
    get {
      return this._FileInformationClass;
    }
  }

  /// <summary>
  /// Defaults to IntPtr.Zero, so an instance whose buffer was never assigned exposes a null pointer
  /// rather than an arbitrary address.
  /// </summary>
  internal IntPtr _Buffer = IntPtr.Zero;
  public IntPtr Buffer {
    get {
      return this._Buffer;
    }
  }

  internal Int32 _BufferLength;
  public Int32 BufferLength {
    get {
      return this._BufferLength;
    }
  }

  internal Int32 _ValidBytes;
  public Int32 ValidBytes {
    get {
      return this._ValidBytes;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a read notification. Position is Int64 but BytesToRead and BytesRead are Int32, so
/// the position can pass 2 GB while a single count is capped at Int32.MaxValue, 2147483647.
/// </summary>
public class CbfilterNotifyReadFileEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int64 _Position;
  public Int64 Position {
    get {
      return this._Position;
    }
  }

  internal Int32 _BytesToRead;
  public Int32 BytesToRead {
    get {
      return this._BytesToRead;
    }
  }

  internal Int32 _Direction;
  public Int32 Direction {
    get {
      return this._Direction;
    }
  }

  internal Int32 _BytesRead;
  public Int32 BytesRead {
    get {
      return this._BytesRead;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a rename or move notification, carrying the old and new names as read-only strings
/// that stay null unless assigned.
/// </summary>
public class CbfilterNotifyRenameOrMoveFileEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal String _NewFileName;
  public String NewFileName {
    get {
      return this._NewFileName;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for an allocation-size notification; the size is Int64, matching the file offsets used
/// elsewhere here.
/// </summary>
public class CbfilterNotifySetAllocationSizeEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int64 _AllocationSize;
  public Int64 AllocationSize {
    get {
      return this._AllocationSize;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a set-attributes notification, carrying four timestamps and an Int32 attribute
/// mask.
/// </summary>
public class CbfilterNotifySetFileAttributesEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  /// <summary>
  /// Defaults to DateTime.FromFileTimeUtc(0), which has Kind Utc and is later than
  /// DateTime.MinValue, so an unset timestamp compares unequal to default(DateTime). Checks for a
  /// missing time must compare against the zero file time instead. The same holds for the three
  /// timestamps below.
  /// </summary>
  internal DateTime _CreationTime = DateTime.FromFileTimeUtc(0);
  public DateTime CreationTime {
    get {
      return this._CreationTime;
    }
  }

  internal DateTime _LastAccessTime = DateTime.FromFileTimeUtc(0);
  public DateTime LastAccessTime {
    get {
      return this._LastAccessTime;
    }
  }

  internal DateTime _LastWriteTime = DateTime.FromFileTimeUtc(0);
  public DateTime LastWriteTime {
    get {
      return this._LastWriteTime;
    }
  }

  internal DateTime _ChangeTime = DateTime.FromFileTimeUtc(0);
  public DateTime ChangeTime {
    get {
      return this._ChangeTime;
    }
  }

  internal Int32 _Attributes;
  public Int32 Attributes {
    get {
      return this._Attributes;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a set-file-information notification, with the same class, pointer and count layout
/// as the query arguments above.
/// </summary>
public class CbfilterNotifySetFileInfoEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int32 _FileInformationClass;
  public Int32 FileInformationClass {
    get {
      return this._FileInformationClass;
    }
  }

  /// <summary>
  /// Like the query buffer, this is IntPtr.Zero until assigned, and nothing here relates it to
  /// BufferLength or ValidBytes.
  /// </summary>
  internal IntPtr _Buffer = IntPtr.Zero;
  public IntPtr Buffer {
    get {
      return this._Buffer;
    }
  }

  internal Int32 _BufferLength;
  public Int32 BufferLength {
    get {
      return this._BufferLength;
    }
  }

  internal Int32 _ValidBytes;
  public Int32 ValidBytes {
    get {
      return this._ValidBytes;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a set-security notification; SecurityDescriptor is an unmanaged pointer whose size
/// is given by Length, which is Int32 here rather than the Int64 used for lock ranges.
/// </summary>
public class CbfilterNotifySetFileSecurityEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int32 _SecurityInformation;
  public Int32 SecurityInformation {
    get {
      return this._SecurityInformation;
    }
  }

  internal IntPtr _SecurityDescriptor = IntPtr.Zero;
  public IntPtr SecurityDescriptor {
    get {
      return this._SecurityDescriptor;
    }
  }

  internal Int32 _Length;
  public Int32 Length {
    get {
      return this._Length;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a set-file-size notification; Size is Int64.
/// </summary>
public class CbfilterNotifySetFileSizeEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int64 _Size;
  public Int64 Size {
    get {
      return this._Size;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for an unlock-all notification, carrying only the file name, the read-only Status and
/// the writable ResultCode.
/// </summary>
public class CbfilterNotifyUnlockAllEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Same shape as the unlock-all arguments plus an Int64 Key, which matches the type of the Key on
/// the lock arguments.
/// </summary>
public class CbfilterNotifyUnlockAllByKeyEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int64 _Key;
  public Int64 Key {
    get {
      return this._Key;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a single-range unlock; Offset, Length and Key mirror the lock arguments, while the
/// two lock flags are absent.
/// </summary>
public class CbfilterNotifyUnlockSingleEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int64 _Offset;
  public Int64 Offset {
    get {
      return this._Offset;
    }
  }

  internal Int64 _Length;
  public Int64 Length {
    get {
      return this._Length;
    }
  }

  internal Int64 _Key;
  public Int64 Key {
    get {
      return this._Key;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a write notification, mirroring the read arguments: an Int64 Position with Int32
/// counts.
/// </summary>
public class CbfilterNotifyWriteFileEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int64 _Position;
  public Int64 Position {
    get {
      return this._Position;
    }
  }

  internal Int32 _BytesToWrite;
  public Int32 BytesToWrite {
    get {
      return this._BytesToWrite;
    }
  }

  internal Int32 _Direction;
  public Int32 Direction {
    get {
      return this._Direction;
    }
  }

  internal Int32 _BytesWritten;
  public Int32 BytesWritten {
    get {
      return this._BytesWritten;
    }
  }

  internal Int32 _Status;
  public Int32 Status {
    get {
      return this._Status;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a file-name reparse. This class has no Status; ReparsedFileName is read-only,
/// while NewFileName starts null and can be set by a handler alongside ResultCode.
/// </summary>
public class CbfilterReparseFileNameEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int32 _DesiredAccess;
  public Int32 DesiredAccess {
    get {
      return this._DesiredAccess;
    }
  }

  internal String _ReparsedFileName;
  public String ReparsedFileName {
    get {
      return this._ReparsedFileName;
    }
  }

  internal String _NewFileName;
  public String NewFileName {
    get {
      return this._NewFileName;
    }
    // Stores the value exactly as given, with no validation, so null, empty or any other string is
    // accepted.
    set {
      this._NewFileName = value;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for a tag-based reparse. The tag is an Int32, the data is an unmanaged pointer with an
/// Int32 length, and ReissueIO starts false, so it stays false unless a handler sets it.
/// </summary>
public class CbfilterReparseWithTagEventArgs : System.EventArgs {
  internal String Charset;

  internal String _FileName;
  public String FileName {
    get {
      return this._FileName;
    }
  }

  internal Int32 _ReparseTag;
  public Int32 ReparseTag {
    get {
      return this._ReparseTag;
    }
  }

  internal IntPtr _ReparseBuffer = IntPtr.Zero;
  public IntPtr ReparseBuffer {
    get {
      return this._ReparseBuffer;
    }
  }

  internal Int32 _ReparseBufferLength;
  public Int32 ReparseBufferLength {
    get {
      return this._ReparseBufferLength;
    }
  }

  internal bool _ReissueIO;
  public bool ReissueIO {
    get {
      return this._ReissueIO;
    }
    // Accepts either value without checks; nothing in this class reads it back.
    set {
      this._ReissueIO = value;
    }
  }

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for worker-thread creation; ResultCode is the only public member, so it is all a
/// handler can see or change.
/// </summary>
public class CbfilterWorkerThreadCreationEventArgs : System.EventArgs {
  internal String Charset;

  internal Int32 _ResultCode;
  public Int32 ResultCode {
    get {
      return this._ResultCode;
    }
    set {
      this._ResultCode = value;
    }
  }

}

/// <summary>
/// Arguments for worker-thread termination, with no public members at all, so a handler receives no
/// data and cannot return a value through this object.
/// </summary>
public class CbfilterWorkerThreadTerminationEventArgs : System.EventArgs {
  internal String Charset;
}

/// <summary>
/// Arguments for an asynchronous completion. Unlike every other class here it has no Charset field,
/// and both values are read-only: ErrorCode defaults to zero and Description to null.
/// </summary>
public class CbfilterAsyncCompletedEventArgs : System.EventArgs {
  internal Int32 _ErrorCode;
  public Int32 ErrorCode {
    get {
      return _ErrorCode;
    }
  }

  internal String _Description;
  public String Description {
    get {
      return _Description;
    }
  }
}
}
