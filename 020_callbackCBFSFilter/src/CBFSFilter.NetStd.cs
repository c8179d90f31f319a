namespace callback.CBFSFilter{
/// <summary>
/// Data for the AfterGetFileSizes event. Size and AllocationSize have setters, so a handler can
/// change the sizes that are reported.
/// </summary>
public class CbfilterAfterGetFileSizesEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The logical size of the file (where it has EOF).</summary>
public long Size { get { return _Size; } set { _Size = value; } }
internal long _Size;

/// <summary>The allocation size (linked to the physical file on the disk or other storage).</summary>
public long AllocationSize { get { return _AllocationSize; } set { _AllocationSize = value; } }
internal long _AllocationSize;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
/// <summary>
/// This field is internal, so handlers cannot see it. Only code inside this assembly reads or
/// writes it.
/// </summary>
internal string Charset;
}

/// <summary>
/// Data for an IO control request after it has run. Only OutBufferValidBytes, Status and ResultCode
/// have setters, so a handler can report output and a result but cannot replace the buffers or the
/// request.
/// </summary>
public class CbfilterAfterIoctlEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The IO control code.</summary>
public int IoControlCode { get { return _IoControlCode; } }
internal int _IoControlCode;

/// <summary>Buffer with input data.</summary>
public System.IntPtr InBuffer { get { return _InBuffer; } }
internal System.IntPtr _InBuffer = System.IntPtr.Zero;

/// <summary>Length of the InBuffer, in bytes.</summary>
public int InBufferLength { get { return _InBufferLength; } }
internal int _InBufferLength;

/// <summary>Valid bytes in the InBuffer, in bytes.</summary>
public int InBufferValidBytes { get { return _InBufferValidBytes; } }
internal int _InBufferValidBytes;

/// <summary>Buffer with output data.</summary>
public System.IntPtr OutBuffer { get { return _OutBuffer; } }
internal System.IntPtr _OutBuffer = System.IntPtr.Zero;

/// <summary>Length of the OutBuffer, in bytes.</summary>
public int OutBufferLength { get { return _OutBufferLength; } }
internal int _OutBufferLength;

/// <summary>Number of the valid bytes in the OutBuffer, in bytes.</summary>
public int OutBufferValidBytes { get { return _OutBufferValidBytes; } set { _OutBufferValidBytes = value; } }
internal int _OutBufferValidBytes;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterLock event of the CallbackFilter type.</summary>
public class CbfilterAfterLockEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Byte offset, relative to the beginning of the file, at which to start the lock.</summary>
public long Offset { get { return _Offset; } }
internal long _Offset;

/// <summary>The length of the byte range to be locked.</summary>
public long Length { get { return _Length; } }
internal long _Length;

/// <summary>The value to be associated with the byte range specified by the FileOffset and Length parameters.</summary>
public long Key { get { return _Key; } }
internal long _Key;

/// <summary>I/O operations that encounter a lock fail immediately with a status code that indicates a lock violation.</summary>
public bool FailImmediately { get { return _FailImmediately; } }
internal bool _FailImmediately;

/// <summary>The request for locking is for an exclusive lock.</summary>
public bool ExclusiveLock { get { return _ExclusiveLock; } }
internal bool _ExclusiveLock;

/// <summary>The result of the method to lock bytes range.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterOpenFile event of the CallbackFilter type.</summary>
public class CbfilterAfterOpenFileEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Information about the type of access to the file that the application requires.</summary>
public int DesiredAccess { get { return _DesiredAccess; } }
internal int _DesiredAccess;

/// <summary>Reserved.</summary>
public int Attributes { get { return _Attributes; } }
internal int _Attributes;

/// <summary>Information about the sharing mode of the file.</summary>
public int ShareMode { get { return _ShareMode; } }
internal int _ShareMode;

/// <summary>Information about how to create or open the file.</summary>
public int Options { get { return _Options; } }
internal int _Options;

/// <summary>Action to take if the file already exists or does not exist.</summary>
public int CreateDisposition { get { return _CreateDisposition; } }
internal int _CreateDisposition;

/// <summary>The resulting NTSTATUS code from file opening.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterQueryFileInfo event of the CallbackFilter type.</summary>
public class CbfilterAfterQueryFileInfoEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Information about the file that is being queried.</summary>
public int FileInformationClass { get { return _FileInformationClass; } }
internal int _FileInformationClass;

/// <summary>Information are returned to the buffer through this pointer.</summary>
public System.IntPtr Buffer { get { return _Buffer; } }
internal System.IntPtr _Buffer = System.IntPtr.Zero;

/// <summary>The buffer length in bytes.</summary>
public int BufferLength { get { return _BufferLength; } }
internal int _BufferLength;

/// <summary>Valid bytes, returned to the buffer.</summary>
public int ValidBytes { get { return _ValidBytes; } set { _ValidBytes = value; } }
internal int _ValidBytes;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterReadFile event of the CallbackFilter type.</summary>
public class CbfilterAfterReadFileEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Offset in the file at which to begin the read operation.</summary>
public long Position { get { return _Position; } }
internal long _Position;

/// <summary>Buffer with input data.</summary>
public System.IntPtr Buffer { get { return _Buffer; } }
internal System.IntPtr _Buffer = System.IntPtr.Zero;

/// <summary>Length of the Buffer (in bytes).</summary>
public int BufferLength { get { return _BufferLength; } }
internal int _BufferLength;

/// <summary>The length of the data to be transferred, in bytes.</summary>
public int BytesToRead { get { return _BytesToRead; } }
internal int _BytesToRead;

/// <summary>Reserved.</summary>
public int Direction { get { return _Direction; } }
internal int _Direction;

/// <summary>The number of bytes read.</summary>
public int BytesRead { get { return _BytesRead; } set { _BytesRead = value; } }
internal int _BytesRead;

/// <summary>The result of the file reading.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterRenameOrMoveFile event of the CallbackFilter type.</summary>
public class CbfilterAfterRenameOrMoveFileEventArgs : System.EventArgs{/// <summary>The existing name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The new name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string NewFileName { get { return _NewFileName; } }
internal string _NewFileName;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterSetAllocationSize event of the CallbackFilter type.</summary>
public class CbfilterAfterSetAllocationSizeEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The new allocation size of the file.</summary>
public long AllocationSize { get { return _AllocationSize; } }
internal long _AllocationSize;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterSetFileAttributes event of the CallbackFilter type.</summary>
public class CbfilterAfterSetFileAttributesEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The creation time of the file.</summary>
public System.DateTime CreationTime { get { return _CreationTime; } }
/// <summary>
/// FromFileTimeUtc(0) is the FILETIME epoch with Kind set to Utc, not DateTime.MinValue. Code that
/// compares against an unset value must use that same epoch.
/// </summary>
internal System.DateTime _CreationTime = System.DateTime.FromFileTimeUtc(0);

/// <summary>The last access time of the file.</summary>
public System.DateTime LastAccessTime { get { return _LastAccessTime; } }
internal System.DateTime _LastAccessTime = System.DateTime.FromFileTimeUtc(0);

/// <summary>The last write time of the file.</summary>
public System.DateTime LastWriteTime { get { return _LastWriteTime; } }
internal System.DateTime _LastWriteTime = System.DateTime.FromFileTimeUtc(0);

/// <summary>The last change time of the file.</summary>
public System.DateTime ChangeTime { get { return _ChangeTime; } }
internal System.DateTime _ChangeTime = System.DateTime.FromFileTimeUtc(0);

/// <summary>The file attributes. </summary>
public int Attributes { get { return _Attributes; } }
internal int _Attributes;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterSetFileInfo event of the CallbackFilter type.</summary>
public class CbfilterAfterSetFileInfoEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Information about the file that is being changed.</summary>
public int FileInformationClass { get { return _FileInformationClass; } }
internal int _FileInformationClass;

/// <summary>Buffer with information.</summary>
public System.IntPtr Buffer { get { return _Buffer; } }
internal System.IntPtr _Buffer = System.IntPtr.Zero;

/// <summary>The buffer length in bytes.</summary>
public int BufferLength { get { return _BufferLength; } }
internal int _BufferLength;

/// <summary>Valid bytes in the Buffer.</summary>
public int ValidBytes { get { return _ValidBytes; } }
internal int _ValidBytes;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterSetFileSecurity event of the CallbackFilter type.</summary>
public class CbfilterAfterSetFileSecurityEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Type of the required descriptor.</summary>
public int SecurityInformation { get { return _SecurityInformation; } }
internal int _SecurityInformation;

/// <summary>Buffer with security descriptor.</summary>
public System.IntPtr SecurityDescriptor { get { return _SecurityDescriptor; } }
internal System.IntPtr _SecurityDescriptor = System.IntPtr.Zero;

/// <summary>The length of the descriptor.</summary>
public int Length { get { return _Length; } }
internal int _Length;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterSetFileSize event of the CallbackFilter type.</summary>
public class CbfilterAfterSetFileSizeEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The new size of the file.</summary>
public long Size { get { return _Size; } }
internal long _Size;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterUnlockAll event of the CallbackFilter type.</summary>
public class CbfilterAfterUnlockAllEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterUnlockAllByKey event of the CallbackFilter type.</summary>
public class CbfilterAfterUnlockAllByKeyEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The Key value specified by the locking request.</summary>
public long Key { get { return _Key; } }
internal long _Key;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterUnlockSingle event of the CallbackFilter type.</summary>
public class CbfilterAfterUnlockSingleEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Byte offset, relative to the beginning of the file, at which to start the unlock.</summary>
public long Offset { get { return _Offset; } }
internal long _Offset;

/// <summary>The length of the byte range to be unlocked.</summary>
public long Length { get { return _Length; } }
internal long _Length;

/// <summary>The value to be associated with the byte range specified by the FileOffset and Length parameters.</summary>
public long Key { get { return _Key; } }
internal long _Key;

/// <summary>The resulting NTSTATUS code from the operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the AfterWriteFile event of the CallbackFilter type.</summary>
public class CbfilterAfterWriteFileEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Offset in the file at which to begin the write operation.</summary>
public long Position { get { return _Position; } }
internal long _Position;

/// <summary>Buffer with input data.</summary>
public System.IntPtr Buffer { get { return _Buffer; } }
internal System.IntPtr _Buffer = System.IntPtr.Zero;

/// <summary>Length of the Buffer (in bytes).</summary>
public int BufferLength { get { return _BufferLength; } }
internal int _BufferLength;

/// <summary>The length of the data to be transferred, in bytes.</summary>
public int BytesToWrite { get { return _BytesToWrite; } }
internal int _BytesToWrite;

/// <summary>Reserved.</summary>
public int Direction { get { return _Direction; } }
internal int _Direction;

/// <summary>The number of bytes written.</summary>
public int BytesWritten { get { return _BytesWritten; } set { _BytesWritten = value; } }
internal int _BytesWritten;

/// <summary>The result of the file writing operation.</summary>
public int Status { get { return _Status; } set { _Status = value; } }
internal int _Status;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeCanFileBeDeleted event of the CallbackFilter type.</summary>
public class CbfilterBeforeCanFileBeDeletedEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>A flag, which indicates whether the file can be deleted or not. Set values of this parameter from the code of this event.</summary>
public bool CanDelete { get { return _CanDelete; } set { _CanDelete = value; } }
internal bool _CanDelete;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>A flag, which indicates whether to process this request via regular, default, implementation or not. Set values of this parameter from the code of this event.</summary>
public bool ProcessRequest { get { return _ProcessRequest; } set { _ProcessRequest = value; } }
internal bool _ProcessRequest;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeCleanupFile event of the CallbackFilter type.</summary>
public class CbfilterBeforeCleanupFileEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeCloseFile event of the CallbackFilter type.</summary>
public class CbfilterBeforeCloseFileEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeCreateFile event of the CallbackFilter type.</summary>
public class CbfilterBeforeCreateFileEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Information about the type of access to the file that the application requires. Set values of this parameter from the code of this event.</summary>
public int DesiredAccess { get { return _DesiredAccess; } set { _DesiredAccess = value; } }
internal int _DesiredAccess;

/// <summary>Reserved. Set values of this parameter from the code of this event.</summary>
public int Attributes { get { return _Attributes; } set { _Attributes = value; } }
internal int _Attributes;

/// <summary>Information about the sharing mode of the file. Set values of this parameter from the code of this event.</summary>
public int ShareMode { get { return _ShareMode; } set { _ShareMode = value; } }
internal int _ShareMode;

/// <summary>Information about how to create or open the file. Set values of this parameter from the code of this event.</summary>
public int Options { get { return _Options; } set { _Options = value; } }
internal int _Options;

/// <summary>Action to take if the file already exists or does not exist. Set values of this parameter from the code of this event.</summary>
public int CreateDisposition { get { return _CreateDisposition; } set { _CreateDisposition = value; } }
internal int _CreateDisposition;

/// <summary>Reserved.</summary>
public bool VirtualFile { get { return _VirtualFile; } set { _VirtualFile = value; } }
internal bool _VirtualFile;

/// <summary>A flag, which indicates whether to process this request via regular, default, implementation or not. Set values of this parameter from the code of this event.</summary>
public bool ProcessRequest { get { return _ProcessRequest; } set { _ProcessRequest = value; } }
internal bool _ProcessRequest;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeCreateHardLink event of the CallbackFilter type.</summary>
public class CbfilterBeforeCreateHardLinkEventArgs : System.EventArgs{/// <summary>The existing name of the requested file from the root of the virtual drive, for example "\file.txt". </summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The name of hard link from the root of the virtual drive, for example "\link.txt".</summary>
public string LinkName { get { return _LinkName; } }
internal string _LinkName;

/// <summary>The behavior if the link already exists. Set values of this parameter from the code of this event.</summary>
public bool ReplaceIfExists { get { return _ReplaceIfExists; } set { _ReplaceIfExists = value; } }
internal bool _ReplaceIfExists;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>A flag, which indicates whether to process this request via regular, default, implementation or not. Set values of this parameter from the code of this event.</summary>
public bool ProcessRequest { get { return _ProcessRequest; } set { _ProcessRequest = value; } }
internal bool _ProcessRequest;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeDeleteFile event of the CallbackFilter type.</summary>
public class CbfilterBeforeDeleteFileEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeFilterAttachToVolume event of the CallbackFilter type.</summary>
public class CbfilterBeforeFilterAttachToVolumeEventArgs : System.EventArgs{/// <summary>The name of the volume.</summary>
public string VolumeName { get { return _VolumeName; } }
internal string _VolumeName;

/// <summary>The flag, which indicates whether to skip this volume or not. Set value of this parameter from the code of this event.</summary>
public bool SkipVolume { get { return _SkipVolume; } set { _SkipVolume = value; } }
internal bool _SkipVolume;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeFsctl event of the CallbackFilter type.</summary>
public class CbfilterBeforeFsctlEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The FSCTL code.</summary>
public int FsControlCode { get { return _FsControlCode; } }
internal int _FsControlCode;

/// <summary>Buffer with input data.</summary>
public System.IntPtr InBuffer { get { return _InBuffer; } }
internal System.IntPtr _InBuffer = System.IntPtr.Zero;

/// <summary>In bytes, length of the InBuffer buffer.</summary>
public int InBufferLength { get { return _InBufferLength; } }
internal int _InBufferLength;

/// <summary>Valid bytes in the InBuffer buffer.</summary>
public int InBufferValidBytes { get { return _InBufferValidBytes; } set { _InBufferValidBytes = value; } }
internal int _InBufferValidBytes;

/// <summary>Buffer with output data.</summary>
public System.IntPtr OutBuffer { get { return _OutBuffer; } }
internal System.IntPtr _OutBuffer = System.IntPtr.Zero;

/// <summary>In bytes, length of the OutBuffer buffer.</summary>
public int OutBufferLength { get { return _OutBufferLength; } }
internal int _OutBufferLength;

/// <summary>Valid bytes in the OutBuffer buffer.</summary>
public int OutBufferValidBytes { get { return _OutBufferValidBytes; } set { _OutBufferValidBytes = value; } }
internal int _OutBufferValidBytes;

/// <summary>The flag, which indicates whether to process this request via regular, default, implementation or not. Set value of this parameter from the code of this event.</summary>
public bool ProcessRequest { get { return _ProcessRequest; } set { _ProcessRequest = value; } }
internal bool _ProcessRequest;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeGetFileSecurity event of the CallbackFilter type.</summary>
public class CbfilterBeforeGetFileSecurityEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>Type of the required descriptor.</summary>
public int SecurityInformation { get { return _SecurityInformation; } }
internal int _SecurityInformation;

/// <summary>Buffer with security descriptor.</summary>
public System.IntPtr SecurityDescriptor { get { return _SecurityDescriptor; } }
internal System.IntPtr _SecurityDescriptor = System.IntPtr.Zero;

/// <summary>The length of the descriptor.</summary>
public int Length { get { return _Length; } }
internal int _Length;

/// <summary>The length of the descriptor. The required value of this parameter must be set from the code of this event if the buffer is too small.</summary>
public int LengthNeeded { get { return _LengthNeeded; } set { _LengthNeeded = value; } }
internal int _LengthNeeded;

/// <summary>An identifier for the file.</summary>
public System.IntPtr FileContext { get { return _FileContext; } set { _FileContext = value; } }
internal System.IntPtr _FileContext = System.IntPtr.Zero;

/// <summary>An identifier for the handle to the file.</summary>
public System.IntPtr HandleContext { get { return _HandleContext; } set { _HandleContext = value; } }
internal System.IntPtr _HandleContext = System.IntPtr.Zero;

/// <summary>The flag, which indicates whether to process this request via regular, default, implementation or not. Set value of this parameter from the code of this event.</summary>
public bool ProcessRequest { get { return _ProcessRequest; } set { _ProcessRequest = value; } }
internal bool _ProcessRequest;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}

/// <summary>Parameters for the BeforeIoctl event of the CallbackFilter type.</summary>
public class CbfilterBeforeIoctlEventArgs : System.EventArgs{/// <summary>The name of the requested file from the root of the virtual drive, for example "\file.txt".</summary>
public string FileName { get { return _FileName; } }
internal string _FileName;

/// <summary>The IO control code.</summary>
public int IoControlCode { get { return _IoControlCode; } }
internal int _IoControlCode;

/// <summary>Buffer with input data.</summary>
public System.IntPtr InBuffer { get { return _InBuffer; } }
internal System.IntPtr _InBuffer = System.IntPtr.Zero;

/// <summary>Length of the InBuffer, in bytes.</summary>
public int InBufferLength { get { return _InBufferLength; } }
internal int _InBufferLength;

/// <summary>Valid bytes in the InBuffer, in bytes.</summary>
public int InBufferValidBytes { get { return _InBufferValidBytes; } set { _InBufferValidBytes = value; } }
internal int _InBufferValidBytes;

/// <summary>Buffer with output data.</summary>
public System.IntPtr OutBuffer { get { return _OutBuffer; } }
internal System.IntPtr _OutBuffer = System.IntPtr.Zero;

/// <summary>Length of the OutBuffer, in bytes.</summary>
public int OutBufferLength { get { return _OutBufferLength; } }
internal int _OutBufferLength;

/// <summary>Number of the valid bytes in the OutBuffer, in bytes.</summary>
public int OutBufferValidBytes { get { return _OutBufferValidBytes; } set { _OutBufferValidBytes = value; } }
internal int _OutBufferValidBytes;

/// <summary>The flag, which indicates whether to process this request via regular, default, implementation or not. Set value of this parameter from the code of this event.</summary>
public bool ProcessRequest { get { return _ProcessRequest; } set { _ProcessRequest = value; } }
internal bool _ProcessRequest;

/// <summary>Reserved.</summary>
public int ResultCode { get { return _ResultCode; } set { _ResultCode = value; } }
internal int _ResultCode;
internal string Charset;
}
} // namespace callback.CBFSFilter
