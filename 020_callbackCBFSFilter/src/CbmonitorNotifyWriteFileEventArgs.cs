using System;
using callback.CBFSFilter;

namespace callback.CBFSFilter
{
  /// Additional information related to an NotifyWriteFile event of the Cbmonitor class.
  public class CbmonitorNotifyWriteFileEventArgs : System.EventArgs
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
    /// A byte offset held as a long; the byte counts here stay int.
    /// </summary>
    internal long _Position;
    /// The offset within the file for the start of the I/O operation.
    public long Position
    {
      get {
        return _Position;
      }
    }

    internal int _BytesToWrite;
    /// The length, in bytes, of the write operation.
    public int BytesToWrite
    {
      get {
        return _BytesToWrite;
      }
    }

    /// <summary>
    /// Raw int value; its meaning is not decoded here.
    /// </summary>
    internal int _Direction;
    /// The direction of the transfer.
    public int Direction
    {
      get {
        return _Direction;
      }
    }

    /// <summary>
    /// May be less than BytesToWrite when the write ends short.
    /// </summary>
    internal int _BytesWritten;
    /// The number of bytes that were actually written.
    public int BytesWritten
    {
      get {
        return _BytesWritten;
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

    /// Creates a new instance of CbmonitorNotifyWriteFileEventArgs.
    public CbmonitorNotifyWriteFileEventArgs()
    {
    }
  }
}
