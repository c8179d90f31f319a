/*
 * Defines the data objects, derived from EventArgs, that carry the values of one filter event each
 * between code in this assembly and a handler. Each class pairs internal fields, which only code
 * inside the assembly can assign, with public properties. A getter-only property lets the handler
 * read a value but not change it, while a property with a setter lets the handler overwrite the
 * stored field. The classes whose names begin with Before all add settable ProcessRequest and
 * ResultCode, and every one except the open-file class also has settable FileContext and
 * HandleContext pointers. The classes whose names begin with Notify leave everything read-only
 * except ResultCode. No class has a constructor, validation or other logic, so any value a handler
 * assigns is stored exactly as given.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace callback.CBFSFilter {
  /// <summary>
  /// Carries one lock request. Offset and Length describe the range as two plain longs and both are
  /// settable, as are the FailImmediately and ExclusiveLock flags; Key is read-only. Read as offset
  /// plus length, Offset 100 with Length 50 covers bytes 100 to 149, but nothing here checks that
  /// Length is positive or that the sum stays within the long range.
  /// </summary>
  public class CbfilterBeforeLockEventArgs : EventArgs {
    /// <summary>
    /// Every class here declares this internal field, and no property exposes it, so only code
    /// inside the assembly can read or assign it.
    /// </summary>
    internal String Charset;

    internal String _FileName;
    internal long _Offset;
    internal long _Length;
    internal long _Key;
    /// <summary>
    /// Starts as IntPtr.Zero, so a handler that never assigns FileContext leaves it zero. The class
    /// only stores the pointer-sized value; it never dereferences or frees what it points to.
    /// </summary>
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    /// <summary>
    /// Both flags default to false on a new instance and keep whatever a handler assigns; this
    /// class gives them no further meaning.
    /// </summary>
    internal bool _FailImmediately;
    internal bool _ExclusiveLock;
    /// <summary>
    /// Defaults to false until assembly code or a handler assigns it. Through the setter the
    /// handler can change it either way.
    /// </summary>
    internal bool _ProcessRequest;
    /// <summary>
    /// Defaults to 0 on a new instance; the public setter is the only way a handler can store a
    /// different code.
    /// </summary>
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public long Offset { get {
     return _Offset; }
    
     set {
      _Offset = value;
     } 
    }

    public long Length { get {
     return _Length; }
    
     set {
      _Length = value;
     } 
    }

    /// <summary>
    /// Getter only. Unlike Offset and Length, the handler can see the key but cannot replace it.
    /// </summary>
    public long Key { get {
     return _Key; }
    }

    public bool FailImmediately { get {
     return _FailImmediately; }
    
     set {
      _FailImmediately = value;
     } 
    }

    public bool ExclusiveLock { get {
     return _ExclusiveLock; }
    
     set {
      _ExclusiveLock = value;
     } 
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Unlike every other Before class in this file, this one has no FileContext or HandleContext
  /// field. Every open parameter except FileName is settable, and VirtualFile is an extra settable
  /// flag.
  /// </summary>
  public class CbfilterBeforeOpenFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    /// <summary>
    /// Access, attributes, share mode, options and disposition are raw ints with no enum type or
    /// range check, so any bit pattern a handler assigns is kept.
    /// </summary>
    internal int _DesiredAccess;
    internal int _Attributes;
    internal int _ShareMode;
    internal int _Options;
    internal int _CreateDisposition;
    internal bool _VirtualFile;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    /// <summary>
    /// FileName is getter-only in every class that has it, so a handler cannot redirect the request
    /// to another name through this object.
    /// </summary>
    public String FileName { get {
     return _FileName; }
    }

    public int DesiredAccess { get {
     return _DesiredAccess; }
    
     set {
      _DesiredAccess = value;
     } 
    }

    public int Attributes { get {
     return _Attributes; }
    
     set {
      _Attributes = value;
     } 
    }

    public int ShareMode { get {
     return _ShareMode; }
    
     set {
      _ShareMode = value;
     } 
    }

    public int Options { get {
     return _Options; }
    
     set {
      _Options = value;
     } 
    }

    public int CreateDisposition { get {
     return _CreateDisposition; }
    
     set {
      _CreateDisposition = value;
     } 
    }

    public bool VirtualFile { get {
     return _VirtualFile; }
    
     set {
      _VirtualFile = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Buffer, BufferLength and FileInformationClass are getter-only, so a handler cannot swap the
  /// buffer or its declared size. ValidBytes is the one buffer-related value it may set.
  /// </summary>
  public class CbfilterBeforeQueryFileInfoEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _FileInformationClass;
    /// <summary>
    /// A raw pointer rather than a managed array. Its size is known only from BufferLength, and any
    /// access to the memory must go through IntPtr-based APIs.
    /// </summary>
    internal IntPtr _Buffer = IntPtr.Zero;
    internal int _BufferLength;
    /// <summary>
    /// Nothing here bounds ValidBytes. With a BufferLength of 40, keeping the value within 0 to 40
    /// is up to the handler.
    /// </summary>
    internal int _ValidBytes;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int FileInformationClass { get {
     return _FileInformationClass; }
    }

    public IntPtr Buffer { get {
     return _Buffer; }
    }

    public int BufferLength { get {
     return _BufferLength; }
    }

    public int ValidBytes { get {
     return _ValidBytes; }
    
     set {
      _ValidBytes = value;
     } 
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Position and BytesToRead are settable, but Buffer, BufferLength and Direction are not. A
  /// handler can therefore shift or shorten the read, but it cannot supply a different buffer.
  /// </summary>
  public class CbfilterBeforeReadFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal long _Position;
    internal IntPtr _Buffer = IntPtr.Zero;
    internal int _BufferLength;
    /// <summary>
    /// BytesToRead is an int while Position is a long. One request's count therefore stays within
    /// Int32.MaxValue even when the position is far larger. For example, Position 5,000,000,000
    /// with BytesToRead 4096 fits both types.
    /// </summary>
    internal int _BytesToRead;
    /// <summary>
    /// Direction is a raw int with a getter only, and this class does not interpret its values.
    /// </summary>
    internal int _Direction;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public long Position { get {
     return _Position; }
    
     set {
      _Position = value;
     } 
    }

    public IntPtr Buffer { get {
     return _Buffer; }
    }

    public int BufferLength { get {
     return _BufferLength; }
    }

    public int BytesToRead { get {
     return _BytesToRead; }
    
     set {
      _BytesToRead = value;
     } 
    }

    public int Direction { get {
     return _Direction; }
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Both the current and the new name are getter-only, so a handler cannot change the destination
  /// here. Only ReplaceIfExists, the two contexts, ProcessRequest and ResultCode are settable.
  /// </summary>
  public class CbfilterBeforeRenameOrMoveFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal String _NewFileName;
    internal bool _ReplaceIfExists;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public String NewFileName { get {
     return _NewFileName; }
    }

    public bool ReplaceIfExists { get {
     return _ReplaceIfExists; }
    
     set {
      _ReplaceIfExists = value;
     } 
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// AllocationSize is a settable long with no sign or range check, so a negative value assigned by
  /// a handler is kept as is.
  /// </summary>
  public class CbfilterBeforeSetAllocationSizeEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal long _AllocationSize;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public long AllocationSize { get {
     return _AllocationSize; }
    
     set {
      _AllocationSize = value;
     } 
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// The four times and Attributes are all settable. Each time starts from the value below rather
  /// than from default(DateTime).
  /// </summary>
  public class CbfilterBeforeSetFileAttributesEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    /// <summary>
    /// DateTime.FromFileTimeUtc(0) is file time zero with Kind Utc, so ToFileTimeUtc on an
    /// unassigned time returns 0. By contrast, default(DateTime) lies before the file-time range,
    /// and ToFileTimeUtc would throw ArgumentOutOfRangeException for it.
    /// </summary>
    internal DateTime _CreationTime = DateTime.FromFileTimeUtc(0);
    internal DateTime _LastAccessTime = DateTime.FromFileTimeUtc(0);
    internal DateTime _LastWriteTime = DateTime.FromFileTimeUtc(0);
    internal DateTime _ChangeTime = DateTime.FromFileTimeUtc(0);
    /// <summary>
    /// A raw int of attribute bits with no enum type, so combinations are formed with bitwise OR by
    /// the handler.
    /// </summary>
    internal int _Attributes;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public DateTime CreationTime { get {
     return _CreationTime; }
    
     set {
      _CreationTime = value;
     } 
    }

    public DateTime LastAccessTime { get {
     return _LastAccessTime; }
    
     set {
      _LastAccessTime = value;
     } 
    }

    public DateTime LastWriteTime { get {
     return _LastWriteTime; }
    
     set {
      _LastWriteTime = value;
     } 
    }

    public DateTime ChangeTime { get {
     return _ChangeTime; }
    
     set {
      _ChangeTime = value;
     } 
    }

    public int Attributes { get {
     return _Attributes; }
    
     set {
      _Attributes = value;
     } 
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Has the same shape as the query-info class above: class, buffer pointer and length are
  /// read-only, and only ValidBytes, the contexts, ProcessRequest and ResultCode are settable.
  /// </summary>
  public class CbfilterBeforeSetFileInfoEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _FileInformationClass;
    internal IntPtr _Buffer = IntPtr.Zero;
    internal int _BufferLength;
    internal int _ValidBytes;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int FileInformationClass { get {
     return _FileInformationClass; }
    }

    public IntPtr Buffer { get {
     return _Buffer; }
    }

    public int BufferLength { get {
     return _BufferLength; }
    }

    public int ValidBytes { get {
     return _ValidBytes; }
    
     set {
      _ValidBytes = value;
     } 
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Everything describing the security change is getter-only: which parts, the descriptor pointer
  /// and its byte length. A handler can only set the contexts, ProcessRequest and ResultCode.
  /// </summary>
  public class CbfilterBeforeSetFileSecurityEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _SecurityInformation;
    internal IntPtr _SecurityDescriptor = IntPtr.Zero;
    /// <summary>
    /// Length is the byte count of the memory behind SecurityDescriptor. It is an int here, unlike
    /// the long Length of the lock classes.
    /// </summary>
    internal int _Length;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int SecurityInformation { get {
     return _SecurityInformation; }
    }

    public IntPtr SecurityDescriptor { get {
     return _SecurityDescriptor; }
    }

    public int Length { get {
     return _Length; }
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Size is a settable long. As with AllocationSize, no check keeps it non-negative.
  /// </summary>
  public class CbfilterBeforeSetFileSizeEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal long _Size;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public long Size { get {
     return _Size; }
    
     set {
      _Size = value;
     } 
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Carries no range and no key, only the file name plus the common context, ProcessRequest and
  /// ResultCode members.
  /// </summary>
  public class CbfilterBeforeUnlockAllEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Adds only a read-only Key to the unlock-all shape, so the handler sees which key is meant but
  /// cannot change it.
  /// </summary>
  public class CbfilterBeforeUnlockAllByKeyEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal long _Key;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public long Key { get {
     return _Key; }
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Has the same settable Offset and Length and read-only Key as the lock class, but no
  /// FailImmediately or ExclusiveLock flags.
  /// </summary>
  public class CbfilterBeforeUnlockSingleEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal long _Offset;
    internal long _Length;
    internal long _Key;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public long Offset { get {
     return _Offset; }
    
     set {
      _Offset = value;
     } 
    }

    public long Length { get {
     return _Length; }
    
     set {
      _Length = value;
     } 
    }

    public long Key { get {
     return _Key; }
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Mirrors the read class field for field. Position and BytesToWrite are settable, while Buffer,
  /// BufferLength and Direction are read-only.
  /// </summary>
  public class CbfilterBeforeWriteFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal long _Position;
    internal IntPtr _Buffer = IntPtr.Zero;
    internal int _BufferLength;
    /// <summary>
    /// An int count paired with a long Position, as in the read class. For example, BytesToWrite
    /// 512 at Position 0 and at Position 10,000,000,000 are both representable.
    /// </summary>
    internal int _BytesToWrite;
    internal int _Direction;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal bool _ProcessRequest;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public long Position { get {
     return _Position; }
    
     set {
      _Position = value;
     } 
    }

    public IntPtr Buffer { get {
     return _Buffer; }
    }

    public int BufferLength { get {
     return _BufferLength; }
    }

    public int BytesToWrite { get {
     return _BytesToWrite; }
    
     set {
      _BytesToWrite = value;
     } 
    }

    public int Direction { get {
     return _Direction; }
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public bool ProcessRequest { get {
     return _ProcessRequest; }
    
     set {
      _ProcessRequest = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// The only class here whose FileContext and HandleContext are getter-only. A handler sees both
  /// pointers but can set nothing except ResultCode.
  /// </summary>
  public class CbfilterCleanupContextEventArgs : EventArgs {
    internal String Charset;

    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal int _ResultCode;

    public IntPtr FileContext { get {
     return _FileContext; }
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Contexts and ResultCode are settable, but unlike the Before classes there is no ProcessRequest
  /// member.
  /// </summary>
  public class CbfilterDeleteVirtualFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal IntPtr _FileContext = IntPtr.Zero;
    internal IntPtr _HandleContext = IntPtr.Zero;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public IntPtr FileContext { get {
     return _FileContext; }
    
     set {
      _FileContext = value;
     } 
    }

    public IntPtr HandleContext { get {
     return _HandleContext; }
    
     set {
      _HandleContext = value;
     } 
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// The only class here with no ResultCode. ErrorCode and Description are both getter-only, so a
  /// handler can read but never change anything on it.
  /// </summary>
  public class CbfilterErrorEventArgs : EventArgs {
    internal String Charset;

    internal int _ErrorCode;
    internal String _Description;

    public int ErrorCode { get {
     return _ErrorCode; }
    }

    public String Description { get {
     return _Description; }
    }

  }

  /// <summary>
  /// Carries nothing but a settable ResultCode, which starts at 0.
  /// </summary>
  public class CbfilterFilterStartEventArgs : EventArgs {
    internal String Charset;

    internal int _ResultCode;

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Has the same single settable ResultCode as the start class above.
  /// </summary>
  public class CbfilterFilterStopEventArgs : EventArgs {
    internal String Charset;

    internal int _ResultCode;

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// CanDelete and Status are getter-only. A handler receives the outcome but cannot alter it, and
  /// may only set ResultCode.
  /// </summary>
  public class CbfilterNotifyCanFileBeDeletedEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal bool _CanDelete;
    internal int _Status;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public bool CanDelete { get {
     return _CanDelete; }
    }

    public int Status { get {
     return _Status; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Like the close and delete classes below, it holds only a read-only FileName and a settable
  /// ResultCode.
  /// </summary>
  public class CbfilterNotifyCleanupFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  public class CbfilterNotifyCloseFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Repeats the open parameters of the open-file class above, but every one is getter-only here,
  /// and a read-only Status is added.
  /// </summary>
  public class CbfilterNotifyCreateFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _DesiredAccess;
    internal int _Attributes;
    internal int _ShareMode;
    internal int _Options;
    internal int _CreateDisposition;
    /// <summary>
    /// A raw int that the class does not interpret. Like every other member here except ResultCode,
    /// it cannot be set by a handler.
    /// </summary>
    internal int _Status;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int DesiredAccess { get {
     return _DesiredAccess; }
    }

    public int Attributes { get {
     return _Attributes; }
    }

    public int ShareMode { get {
     return _ShareMode; }
    }

    public int Options { get {
     return _Options; }
    }

    public int CreateDisposition { get {
     return _CreateDisposition; }
    }

    public int Status { get {
     return _Status; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// FileName and LinkName are two separate read-only strings, so the handler gets both ends of the
  /// link without being able to change either.
  /// </summary>
  public class CbfilterNotifyCreateHardLinkEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal String _LinkName;
    internal int _Status;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public String LinkName { get {
     return _LinkName; }
    }

    public int Status { get {
     return _Status; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  public class CbfilterNotifyDeleteFileEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Describes one directory entry per instance: the directory name, the entry name, four times,
  /// sizes, an id, attributes and Status, all read-only. Only ResultCode is settable.
  /// </summary>
  public class CbfilterNotifyEnumerateDirectoryEventArgs : EventArgs {
    internal String Charset;

    internal String _DirectoryName;
    internal String _FileName;
    /// <summary>
    /// Uses the same file-time-zero default as the set-attributes class, so an unassigned time
    /// round-trips to file time 0.
    /// </summary>
    internal DateTime _CreationTime = DateTime.FromFileTimeUtc(0);
    internal DateTime _LastAccessTime = DateTime.FromFileTimeUtc(0);
    internal DateTime _LastWriteTime = DateTime.FromFileTimeUtc(0);
    internal DateTime _ChangeTime = DateTime.FromFileTimeUtc(0);
    /// <summary>
    /// Size and AllocationSize are separate longs, so the class keeps both values side by side, and
    /// FileId is also held as a long.
    /// </summary>
    internal long _Size;
    internal long _AllocationSize;
    internal long _FileId;
    internal int _Attributes;
    internal int _Status;
    internal int _ResultCode;

    public String DirectoryName { get {
     return _DirectoryName; }
    }

    public String FileName { get {
     return _FileName; }
    }

    public DateTime CreationTime { get {
     return _CreationTime; }
    }

    public DateTime LastAccessTime { get {
     return _LastAccessTime; }
    }

    public DateTime LastWriteTime { get {
     return _LastWriteTime; }
    }

    public DateTime ChangeTime { get {
     return _ChangeTime; }
    }

    public long Size { get {
     return _Size; }
    }

    public long AllocationSize { get {
     return _AllocationSize; }
    }

    public long FileId { get {
     return _FileId; }
    }

    public int Attributes { get {
     return _Attributes; }
    }

    public int Status { get {
     return _Status; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Holds only a read-only VolumeName and a settable ResultCode; the detach class below has the
  /// identical shape.
  /// </summary>
  public class CbfilterNotifyFilterAttachToVolumeEventArgs : EventArgs {
    internal String Charset;

    internal String _VolumeName;
    internal int _ResultCode;

    public String VolumeName { get {
     return _VolumeName; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  public class CbfilterNotifyFilterDetachFromVolumeEventArgs : EventArgs {
    internal String Charset;

    internal String _VolumeName;
    internal int _ResultCode;

    public String VolumeName { get {
     return _VolumeName; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Exposes an input and an output buffer, each as a pointer, a total length and a valid-byte
  /// count, all getter-only. A handler can inspect them but cannot change any of these values
  /// through this object.
  /// </summary>
  public class CbfilterNotifyFsctlEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _FsControlCode;
    internal IntPtr _InBuffer = IntPtr.Zero;
    internal int _InBufferLength;
    /// <summary>
    /// Each buffer carries both a total length and a valid-byte count. For example, an
    /// InBufferLength of 256 with InBufferValidBytes 16 describes a 256-byte buffer with a separate
    /// count of 16.
    /// </summary>
    internal int _InBufferValidBytes;
    internal IntPtr _OutBuffer = IntPtr.Zero;
    internal int _OutBufferLength;
    internal int _OutBufferValidBytes;
    internal int _Status;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int FsControlCode { get {
     return _FsControlCode; }
    }

    public IntPtr InBuffer { get {
     return _InBuffer; }
    }

    public int InBufferLength { get {
     return _InBufferLength; }
    }

    public int InBufferValidBytes { get {
     return _InBufferValidBytes; }
    }

    public IntPtr OutBuffer { get {
     return _OutBuffer; }
    }

    public int OutBufferLength { get {
     return _OutBufferLength; }
    }

    public int OutBufferValidBytes { get {
     return _OutBufferValidBytes; }
    }

    public int Status { get {
     return _Status; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Has the security fields of the set-security class but adds Status, and, unlike that class,
  /// offers no settable context or ProcessRequest members.
  /// </summary>
  public class CbfilterNotifyGetFileSecurityEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _SecurityInformation;
    internal IntPtr _SecurityDescriptor = IntPtr.Zero;
    internal int _Length;
    internal int _Status;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int SecurityInformation { get {
     return _SecurityInformation; }
    }

    public IntPtr SecurityDescriptor { get {
     return _SecurityDescriptor; }
    }

    public int Length { get {
     return _Length; }
    }

    public int Status { get {
     return _Status; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Size, AllocationSize and Status are getter-only, so the handler can read both sizes but only
  /// assign ResultCode.
  /// </summary>
  public class CbfilterNotifyGetFileSizesEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal long _Size;
    internal long _AllocationSize;
    internal int _Status;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public long Size { get {
     return _Size; }
    }

    public long AllocationSize { get {
     return _AllocationSize; }
    }

    public int Status { get {
     return _Status; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }

  /// <summary>
  /// Same layout as the fsctl class, with IoControlCode in place of FsControlCode. Every member is
  /// getter-only except ResultCode.
  /// </summary>
  public class CbfilterNotifyIoctlEventArgs : EventArgs {
    internal String Charset;

    internal String _FileName;
    internal int _IoControlCode;
    internal IntPtr _InBuffer = IntPtr.Zero;
    internal int _InBufferLength;
    internal int _InBufferValidBytes;
    internal IntPtr _OutBuffer = IntPtr.Zero;
    internal int _OutBufferLength;
    internal int _OutBufferValidBytes;
    internal int _Status;
    internal int _ResultCode;

    public String FileName { get {
     return _FileName; }
    }

    public int IoControlCode { get {
     return _IoControlCode; }
    }

    public IntPtr InBuffer { get {
     return _InBuffer; }
    }

    public int InBufferLength { get {
     return _InBufferLength; }
    }

    public int InBufferValidBytes { get {
     return _InBufferValidBytes; }
    }

    public IntPtr OutBuffer { get {
     return _OutBuffer; }
    }

    public int OutBufferLength { get {
     return _OutBufferLength; }
    }

    public int OutBufferValidBytes { get {
     return _OutBufferValidBytes; }
    }

    public int Status { get {
     return _Status; }
    }

    public int ResultCode { get {
     return _ResultCode; }
    
     set {
      _ResultCode = value;
     } 
    }

  }
}
