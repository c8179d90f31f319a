using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyGetFileSizes event of the Cbmonitor class.
  public class CbmonitorNotifyGetFileSizesEventArgs : System.EventArgs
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
    /// Logical length in bytes; AllocationSize is the disk space reserved and may differ.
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
    /// The allocation size of the file.
    public long AllocationSize
    {
      get {
        return _AllocationSize;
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

    /// Creates a new instance of CbmonitorNotifyGetFileSizesEventArgs.
    public CbmonitorNotifyGetFileSizesEventArgs()
    {
    }
  }
}
