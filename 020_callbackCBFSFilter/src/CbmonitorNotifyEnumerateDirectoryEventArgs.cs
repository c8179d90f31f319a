using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyEnumerateDirectory event of the Cbmonitor class.
  public class CbmonitorNotifyEnumerateDirectoryEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    /// <summary>
    /// The directory being listed; FileName holds one entry within it, so each entry comes with its
    /// own event data.
    /// </summary>
    internal String _DirectoryName;
    /// Name of the directory.
    public String DirectoryName
    {
      get {
        return _DirectoryName;
      }
    }

    internal String _FileName;
    /// Name of the file in the directory enumeration.
    public String FileName
    {
      get {
        return _FileName;
      }
    }

    /// <summary>
    /// All four times default to FileTime 0, the FILETIME epoch in UTC, rather than
    /// DateTime.MinValue, so a time the library never set reads as that epoch.
    /// </summary>
    internal System.DateTime _CreationTime = System.DateTime.FromFileTimeUtc(0);
    internal System.DateTime _LastAccessTime = System.DateTime.FromFileTimeUtc(0);
    internal System.DateTime _LastWriteTime = System.DateTime.FromFileTimeUtc(0);
    internal System.DateTime _ChangeTime = System.DateTime.FromFileTimeUtc(0);
    /// The time that the file was created.
    public System.DateTime CreationTime
    {
      get {
        return _CreationTime;
      }
    }

    /// The time that the file was last accessed.
    public System.DateTime LastAccessTime
    {
      get {
        return _LastAccessTime;
      }
    }

    /// The time that the file was last modified.
    public System.DateTime LastWriteTime
    {
      get {
        return _LastWriteTime;
      }
    }

    /// The time that the file was last changed.
    public System.DateTime ChangeTime
    {
      get {
        return _ChangeTime;
      }
    }

    /// <summary>
    /// Logical file length in bytes; AllocationSize is the disk space reserved and may differ.
    /// </summary>
    internal long _Size;
    /// The file size.
    public long Size
    {
      get {
        return _Size;
      }
    }

    internal long _AllocationSize;
    /// The allocated size of the file on disk.
    public long AllocationSize
    {
      get {
        return _AllocationSize;
      }
    }

    /// <summary>
    /// A 64-bit identifier held as a signed long, so large values can read as negative.
    /// </summary>
    internal long _FileId;
    /// The file ID.
    public long FileId
    {
      get {
        return _FileId;
      }
    }

    /// <summary>
    /// Raw attribute flags as an int.
    /// </summary>
    internal int _Attributes;
    /// The file attributes.
    public int Attributes
    {
      get {
        return _Attributes;
      }
    }

    /// <summary>
    /// The operation's status, separate from the handler's ResultCode.
    /// </summary>
    internal int _Status;
    /// The status code of the operation.
    public int Status
    {
      get {
        return _Status;
      }
    }

    /// <summary>
    /// Starts at zero unless the handler assigns it.
    /// </summary>
    internal int _ResultCode;
    /// The result code set by the event handler.
    public int ResultCode
    {
      get {
        return _ResultCode;
      }
      set {
        _ResultCode = value;
      }
    }

    /// Creates a new instance of CbmonitorNotifyEnumerateDirectoryEventArgs.
    public CbmonitorNotifyEnumerateDirectoryEventArgs()
    {
    }
  }
}
