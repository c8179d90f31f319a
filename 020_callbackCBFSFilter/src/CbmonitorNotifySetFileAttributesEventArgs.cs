using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifySetFileAttributes event of the Cbmonitor class.
  public class CbmonitorNotifySetFileAttributesEventArgs : System.EventArgs
  {
    // Intermediate objects used by strongly-typed properties/actions. Not for external usage.
    internal String Charset;

    internal String _FileName;
    /// Name of the file.
    public String FileName
    {
      get {
        return _FileName;
      }
    }

    /// <summary>
    /// All four times default to FileTime 0, the FILETIME epoch in UTC, so a time the library did
    /// not fill reads as that epoch, not DateTime.MinValue.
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
    /// Raw attribute flags as an int.
    /// </summary>
    internal int _Attributes;
    /// The new attributes for the file.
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

    /// Creates a new instance of CbmonitorNotifySetFileAttributesEventArgs.
    public CbmonitorNotifySetFileAttributesEventArgs()
    {
    }
  }
}
